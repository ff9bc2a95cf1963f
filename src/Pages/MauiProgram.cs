/*
 * Configures and builds the MAUI app: it registers the App class, community toolkit, camera view
 * and chart support, adds the player database as a service, and maps font files to short family
 * aliases.
 */
using Camera.MAUI;
using CommunityToolkit.Maui;
using Microcharts.Maui;
using Microsoft.Extensions.Logging;
using MimeTor.Pages;

namespace MimeTor.Pages;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        string dbPath = Constants.DatabasePath;
        var builder = MauiApp.CreateBuilder()
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseMauiCameraView()
            .UseMicrocharts();
        // The path is supplied as an extra constructor argument while other PlayerDatabase
        // dependencies come from the service provider; as a singleton, one instance is shared
        // app-wide.
        builder.Services.AddSingleton<PlayerDatabase>(s => ActivatorUtilities.CreateInstance<PlayerDatabase>(s, dbPath));
        builder.ConfigureFonts(fonts =>
        {
            fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
            fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            fonts.AddFont("Font Awesome 6 Brands - Regular - 400.otf", "FAB");
            fonts.AddFont("Font Awesome 6 Free-Regular-400.otf", "FAR");
            fonts.AddFont("Font Awesome 6 Free-Solid-900.otf", "FAS");
        });
        return builder.Build();
    }
}
