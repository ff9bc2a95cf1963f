// Stand-in for Camera.MAUI, not served here. MimeTor only registers it; its camera view needs a
// device's camera and renderer, so there is nothing to register on this host.
namespace Camera.MAUI;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCameraView(this MauiAppBuilder builder) => builder;
}
