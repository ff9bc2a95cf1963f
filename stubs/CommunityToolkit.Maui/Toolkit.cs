// Stand-in for CommunityToolkit.Maui and its MediaElement, not served here: the members MimeTor
// calls. A popup is shown as a modal page over the page that opens it; the media element keeps
// its source and settings, as playing the video needs a device's renderer.
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView
    {
        internal readonly TaskCompletionSource<object?> Closed = new();

        public void Close(object? result = null) => Closed.TrySetResult(result);
    }

    public static class PopupExtensions
    {
        // Completes with the value given to Close, once the popup is taken away.
        public static async Task<object?> ShowPopupAsync(this Page page, Popup popup)
        {
            await page.Navigation.PushModalAsync(new ContentPage { Content = popup });
            var result = await popup.Closed.Task;
            await page.Navigation.PopModalAsync();
            return result;
        }
    }

    public class MediaElement : View
    {
        public MediaSource? Source { get; set; }
        public Aspect Aspect { get; set; }
        public bool ShouldShowPlaybackControls { get; set; }
        public bool ShouldAutoPlay { get; set; }
        public bool ShouldLoopPlayback { get; set; }

        // Playing needs a device's renderer; this host has none.
        public void Play() { }
    }

    public abstract class MediaSource
    {
        public static MediaSource FromFile(string path) => new FileMediaSource { Path = path };
    }

    public class FileMediaSource : MediaSource
    {
        public string? Path { get; set; }

        public static implicit operator string?(FileMediaSource? source) => source?.Path;
    }
}
