/*
 * Renders the app's page frame from code: the constructor builds one MudTheme with a custom light
 * palette, and BuildRenderTree passes it to MudThemeProvider, adds the dialog, snackbar and
 * popover providers, and places the routed page's Body inside MudLayout and MudMainContent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace NanoTps.Shared;

public class MainLayout : LayoutComponentBase
{
    private readonly MudTheme _theme;
    public MainLayout()
    {
        // Only the four listed light-palette colors are set; every other PaletteLight entry and
        // the dark palette keep MudBlazor's defaults.
        _theme = new MudTheme
        {
            PaletteLight = new PaletteLight()
            {
                Primary = "#209CE9",
                Surface = "#20204C",
                TextPrimary = "#209CE9",
                TableLines = "#209CE9"
            }
        };
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The theme, dialog, snackbar and popover providers sit outside MudLayout so every page under
        // Body shares them.
        builder.OpenComponent<MudThemeProvider>(0);
        builder.AddAttribute(1, "Theme", _theme);
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\r\n");
        builder.OpenComponent<MudDialogProvider>(3);
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n");
        builder.OpenComponent<MudSnackbarProvider>(5);
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n\r\n");
        builder.OpenComponent<MudLayout>(7);
        // Sequence numbers keep counting inside the nested fragments; each call site needs its own
        // fixed literal so the renderer can match elements across renders.
        builder.AddAttribute(8, "ChildContent", new RenderFragment(layout =>
        {
            layout.OpenComponent<MudMainContent>(9);
            layout.AddAttribute(10, "Style", "min-height:100%; background: #20204C");
            layout.AddAttribute(11, "ChildContent", new RenderFragment(content =>
            {
                content.AddContent(12, Body);
            }));
            layout.CloseComponent();
        }));
        builder.CloseComponent();
        builder.OpenComponent<MudPopoverProvider>(13);
        builder.CloseComponent();
    }
}
