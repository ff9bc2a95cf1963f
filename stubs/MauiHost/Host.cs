// Stand-in for the Android host (the platform under MAUI), which can't run here: it does the
// host's part and no more. It hands the app a UI thread with real timers, its data folder,
// the device (an Android tablet), a camera, a share sheet and alerts, builds the app through
// MauiProgram.CreateMauiApp() and opens its window. The window and each page as it appears get
// a handler that draws nothing, as there is no screen.
using System.Collections.Concurrent;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using MimeTor.Pages;

namespace MauiHost;

public static class Host
{
    // The answer to the alerts that follow: true for the accept button, false (at first) for cancel.
    public static bool AlertAnswer { get; set; }

    // Each alert shown, as "title: message".
    public static List<string> Alerts { get; } = [];

    // The camera's answer: a recorded video, or none while this is set, as when the user cancels.
    public static bool CameraCancels { get; set; }

    // The last request handed to the share sheet.
    public static ShareRequestBase? LastShare { get; private set; }

    static readonly UiDispatcher ui = new();

    // Runs the body on the app's UI thread, where a user's taps and the app's own code run.
    public static Task Run(Func<Task> body)
    {
        var done = new TaskCompletionSource();
        ui.Post(async _ =>
        {
            try
            {
                await body();
                done.SetResult();
            }
            catch (Exception e) { done.SetException(e); }
        }, null);
        return done.Task;
    }

    // Starts the app; called on the UI thread (Run).
    public static Window Start(string dataFolder)
    {
        Directory.CreateDirectory(dataFolder);
        if (Environment.GetEnvironmentVariable("EXTERNAL_STORAGE") == null)
            Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", Path.Combine(dataFolder, "storage"));
        // A new start is a new process: the timers of an app started before end with it.
        UiDispatcher.StopAll();
        DispatcherProvider.SetCurrent(ui);
        SetCurrent(typeof(FileSystem), "SetCurrent", new AppFolders(dataFolder));
        SetCurrent(typeof(DeviceInfo), "SetCurrent", new Tablet());
        SetCurrent(typeof(MediaPicker), "SetDefault", new Camera());
        SetCurrent(typeof(Share), "SetDefault", new ShareSheet());
        DependencyService.Register<IFontNamedSizeService, FontSizes>();

        var mauiApp = MauiProgram.CreateMauiApp();
        var context = new MauiContext(new HostServices(mauiApp.Services));
        var app = (Application)mauiApp.Services.GetRequiredService<IApplication>();
        app.PageAppearing += (_, page) =>
        {
            if (page is ContentPage && page.Handler == null)
                page.Handler = new NullHandler(context);
        };
        var window = (Window)((IApplication)app).CreateWindow(new ActivationState(context));
        window.Handler = new NullHandler(context);
        // On a device the alert manager subscribes once the window's page is drawn.
        var alerts = typeof(Window).GetProperty("AlertManager", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(window)!;
        alerts.GetType().GetMethod("Subscribe")!.Invoke(alerts, null);
        ((IWindow)window).Created();
        ((IWindow)window).Activated();
        return window;
    }

    // The platform's services are set by the platform alone.
    static void SetCurrent(Type service, string setter, object implementation) =>
        service.GetMethod(setter, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [implementation]);

    static Task<bool> Alert(Page page, AlertArguments alert)
    {
        lock (Alerts) Alerts.Add($"{alert.Title}: {alert.Message}");
        return Task.FromResult(alert.Accept != null && AlertAnswer);
    }

    class HostServices(IServiceProvider app) : IKeyedServiceProvider
    {
        public object? GetService(Type serviceType) => app.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey) =>
            "Microsoft.Maui.Controls.DisplayAlert".Equals(serviceKey) ? new Func<Page, AlertArguments, Task<bool>>(Alert) : null;

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"no {serviceType} for {serviceKey}");
    }

    class NullHandler(IMauiContext context) : IViewHandler
    {
        public IMauiContext? MauiContext => context;
        public object? PlatformView => null;
        public IElement? VirtualView { get; private set; }
        IView? IViewHandler.VirtualView => VirtualView as IView;
        public bool HasContainer { get; set; }
        public object? ContainerView => null;

        public void SetMauiContext(IMauiContext mauiContext) { }
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void Invoke(string command, object? args = null) { }
        public void DisconnectHandler() => VirtualView = null;
        public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
        public void PlatformArrange(Rect frame) { }
    }

    // The UI thread: one thread runs what is posted to it in turn; timers tick there at their interval.
    class UiDispatcher : SynchronizationContext, IDispatcherProvider, IDispatcher
    {
        static readonly List<Timer> timers = [];
        readonly BlockingCollection<(SendOrPostCallback, object?)> work = [];
        readonly Thread thread;

        public UiDispatcher()
        {
            thread = new(() =>
            {
                SetSynchronizationContext(this);
                foreach (var (callback, state) in work.GetConsumingEnumerable()) callback(state);
            }) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public override void Post(SendOrPostCallback callback, object? state) => work.Add((callback, state));
        public override SynchronizationContext CreateCopy() => this;

        public IDispatcher? GetForCurrentThread() => this;
        public bool IsDispatchRequired => Thread.CurrentThread != thread;

        public bool Dispatch(Action action)
        {
            Post(_ => action(), null);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }

        public IDispatcherTimer CreateTimer()
        {
            var timer = new Timer(this);
            lock (timers) timers.Add(timer);
            return timer;
        }

        public static void StopAll()
        {
            lock (timers)
            {
                timers.ForEach(t => t.Stop());
                timers.Clear();
            }
        }

        class Timer(UiDispatcher ui) : IDispatcherTimer
        {
            System.Threading.Timer? timer;
            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning => timer != null;
            public event EventHandler? Tick;

            public void Start()
            {
                Stop();
                timer = new(_ => ui.Dispatch(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
            }

            public void Stop()
            {
                timer?.Dispose();
                timer = null;
            }

            void OnTick()
            {
                if (!IsRunning) return;
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    class AppFolders(string dataFolder) : IFileSystem
    {
        public string AppDataDirectory => dataFolder;
        public string CacheDirectory => Directory.CreateDirectory(Path.Combine(dataFolder, "cache")).FullName;
        // The app package holds no files on this host.
        public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new FileNotFoundException(filename);
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);
    }

    class Tablet : IDeviceInfo
    {
        public string Model => "MauiHost";
        public string Manufacturer => "MauiHost";
        public string Name => Environment.MachineName;
        public string VersionString => Environment.OSVersion.VersionString;
        public Version Version => Environment.OSVersion.Version;
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Tablet;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    // Records a blank placeholder video: there is no camera here. The portable FileResult can't
    // open its file, so the video is a FileResult made at run time whose platform member opens it,
    // as the device's does.
    class Camera : IMediaPicker
    {
        static readonly Type RecordedVideo = MakeRecordedVideo();

        public bool IsCaptureSupported => true;

        public Task<FileResult?> CaptureVideoAsync(MediaPickerOptions? options = null)
        {
            if (CameraCancels) return Task.FromResult<FileResult?>(null);
            var path = Path.Combine(FileSystem.CacheDirectory, $"VID_{DateTime.Now:yyyyMMdd_HHmmssfff}.mp4");
            File.WriteAllBytes(path, []);
            return Task.FromResult((FileResult?)Activator.CreateInstance(RecordedVideo, path));
        }

        public static Task<Stream> Open(FileBase file) => Task.FromResult<Stream>(File.OpenRead(file.FullPath));

        static Type MakeRecordedVideo()
        {
            var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("MauiHost.Camera"), AssemblyBuilderAccess.Run);
            foreach (var reached in new[] { "Microsoft.Maui.Essentials", "MauiHost" })
                assembly.SetCustomAttribute(new(typeof(IgnoresAccessChecksToAttribute).GetConstructor([typeof(string)])!, [reached]));
            var type = assembly.DefineDynamicModule("Camera").DefineType("RecordedVideo", TypeAttributes.Public, typeof(FileResult));
            var ctor = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, [typeof(string)]).GetILGenerator();
            ctor.Emit(OpCodes.Ldarg_0);
            ctor.Emit(OpCodes.Ldarg_1);
            ctor.Emit(OpCodes.Call, typeof(FileResult).GetConstructor([typeof(string)])!);
            ctor.Emit(OpCodes.Ret);
            var open = type.DefineMethod("PlatformOpenReadAsync", MethodAttributes.Assembly | MethodAttributes.Virtual | MethodAttributes.HideBySig,
                typeof(Task<Stream>), Type.EmptyTypes).GetILGenerator();
            open.Emit(OpCodes.Ldarg_0);
            open.Emit(OpCodes.Call, typeof(Camera).GetMethod(nameof(Open))!);
            open.Emit(OpCodes.Ret);
            return type.CreateType();
        }

        public Task<FileResult?> PickPhotoAsync(MediaPickerOptions? options = null) => throw new NotSupportedException();
        public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions? options = null) => throw new NotSupportedException();
        public Task<FileResult?> CapturePhotoAsync(MediaPickerOptions? options = null) => throw new NotSupportedException();
        public Task<FileResult?> PickVideoAsync(MediaPickerOptions? options = null) => throw new NotSupportedException();
        public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions? options = null) => throw new NotSupportedException();
    }

    class ShareSheet : IShare
    {
        public Task RequestAsync(ShareTextRequest request) => Keep(request);
        public Task RequestAsync(ShareFileRequest request) => Keep(request);
        public Task RequestAsync(ShareMultipleFilesRequest request) => Keep(request);

        static Task Keep(ShareRequestBase request)
        {
            LastShare = request;
            return Task.CompletedTask;
        }
    }

    public class FontSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small or NamedSize.Caption => 12,
            NamedSize.Medium or NamedSize.Body or NamedSize.Subtitle => 16,
            NamedSize.Large => 20,
            NamedSize.Title => 24,
            _ => 14,
        };
    }
}
