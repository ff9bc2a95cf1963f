// The start on this host: opens MimeTor's window, prints the page shown and its texts, and exits.
// dotnet run --project stubs/MauiHost [data-folder]
using MauiHost;

var dataFolder = args.Length > 0 ? args[0]
    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MimeTor");
await Host.Run(async () =>
{
    var window = Host.Start(dataFolder);
    await Task.Yield();
    var page = window.Page is NavigationPage navigation ? navigation.CurrentPage : window.Page!;
    Console.WriteLine(page.GetType().Name);
    foreach (var text in page.GetVisualTreeDescendants().OfType<IText>())
        Console.WriteLine($"  {text.GetType().Name}: {text.Text}");
});
