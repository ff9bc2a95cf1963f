// Stand-in for Microcharts.Maui, not served here. MimeTor only registers it; its charts need
// SkiaSharp's renderer, so there is nothing to register on this host.
namespace Microcharts.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMicrocharts(this MauiAppBuilder builder) => builder;
}
