using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using NanoTps.Shared;

namespace NanoTps;

public class App : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Every page of this assembly is found by its [Route] and rendered inside MainLayout.
        builder.OpenComponent<Router>(0);
        builder.AddAttribute(1, "AppAssembly", typeof(App).Assembly);
        builder.AddAttribute(2, "Found", (RenderFragment<RouteData>)(routeData => found =>
        {
            found.OpenComponent<RouteView>(3);
            found.AddAttribute(4, "RouteData", routeData);
            found.AddAttribute(5, "DefaultLayout", typeof(MainLayout));
            found.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
