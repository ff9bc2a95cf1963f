// Stand-in for the Android platform's binding (Mono.Android), which only runs on a device:
// the members MimeTor calls. The device's shared storage is a folder of this machine that
// the EXTERNAL_STORAGE variable names, as on Android.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // Resource ids are the compiled constants here; there is nothing to update.
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var root = System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE")
                ?? throw new InvalidOperationException("EXTERNAL_STORAGE names no storage folder");
            // The public folders always exist on a device.
            return new Java.IO.File(Directory.CreateDirectory(Path.Combine(root, type)).FullName);
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path) => Path = path;

        public string Path { get; }

        public File AbsoluteFile => new(System.IO.Path.GetFullPath(Path));
    }
}
