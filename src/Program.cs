/*
 * Starts the WebAssembly host: mounts App at #app and HeadOutlet after head, registers services,
 * then runs.
 */
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using MudBlazor.Services;
using NanoTps;
using NanoTps.Services.Concrete;
using NanoTps.Services.Interfaces;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

// Relative request URIs resolve against the app's own base address.
builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
builder.Services.AddTransient<ITpsService, TpsService>();
builder.Services.AddMudServices();

await builder.Build().RunAsync();
