using MauiHost;
using MimeTor.Pages;
using Xunit;

namespace MimeTor.Tests;

// Drives the app on the host stand-in as a user would.
static class Ui
{
    public static Window Start() => Host.Start(Directory.CreateTempSubdirectory().FullName);

    // The page on top: the last modal one, else the navigation page's current one.
    public static Page Top(Window window) =>
        window.Navigation.ModalStack.LastOrDefault() ?? ((NavigationPage)window.Page!).CurrentPage;

    public static IEnumerable<T> All<T>(Element element) =>
        ((IVisualTreeElement)element).GetVisualTreeDescendants().OfType<T>();

    public static Button Button(Element element, string text) => All<Button>(element).Single(b => b.Text == text);

    public static void Click(Page page, string toolbarItem) =>
        ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == toolbarItem)).Activate();

    // Waits for what a page shows, as a user waits for the screen.
    public static async Task<T> Shown<T>(Func<T?> probe, int seconds = 15)
    {
        for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; await Task.Delay(100))
            if (probe() is { } value && !Equals(value, false)) return value;
        throw new TimeoutException("not shown in time");
    }

    public static Task<T> Shown<T>(Window window, int seconds = 15) where T : Page =>
        Shown(() => Top(window) as T, seconds);

    public static async Task<PlayerListPage> Login(Window window, string coach)
    {
        var login = await Shown<LoginPage>(window);
        All<Entry>(login).Single().Text = coach;
        Button(login, "Login").SendClicked();
        return await Shown<PlayerListPage>(window);
    }

    // The players the list shows.
    public static List<Player> Listed(PlayerListPage page) =>
        ((IEnumerable<Player>?)page.FindByName<ListView>("PlayerListView").ItemsSource)?.ToList() ?? [];

    // A row of a list, made from its item template as the screen makes it.
    public static View Row(ItemsView<Cell> list, object item)
    {
        var cell = (ViewCell)list.ItemTemplate.CreateContent();
        cell.BindingContext = item;
        return cell.View;
    }

    public static View Row(ItemsView list, object item)
    {
        var row = (View)list.ItemTemplate.CreateContent();
        row.BindingContext = item;
        return row;
    }

    public static async Task<PlayerListPage> WithPlayers(Window window, params Player[] players)
    {
        foreach (var player in players) await Pages.App.PlayerDB.SavePlayerAsync(player);
        var list = await Login(window, "Coach");
        await Shown(() => Listed(list).Count == players.Length);
        return list;
    }

    // Selecting the player's row opens the player's scores page.
    public static async Task<PlayerScoresPage> ScoresPage(Window window, Player player)
    {
        var list = await WithPlayers(window, player);
        list.FindByName<ListView>("PlayerListView").SelectedItem = Listed(list)[0];
        return await Shown<PlayerScoresPage>(window);
    }
}
