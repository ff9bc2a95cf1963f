using MauiHost;
using MimeTor.Pages;
using Xunit;
using static MimeTor.Tests.Ui;

namespace MimeTor.Tests;

public class PlayerTests
{
    [Fact]
    public Task StartShowsLoginAndCreatesTheDatabase() => Host.Run(async () =>
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var window = Host.Start(folder);

        await Shown<LoginPage>(window);
        Assert.True(File.Exists(Path.Combine(folder, "players.db3")));
    });

    [Fact]
    public Task LoginWithANameOpensThePlayerList() => Host.Run(async () =>
    {
        await Login(Start(), "Coach Carter");
        Assert.Equal(("Coach Carter", true), LoginPage.User);

        await Login(Start(), " ");
        Assert.False(LoginPage.User.Item2);
    });

    [Fact]
    public Task HitAfterLoggingInAgainIsShownOnTheNewList() => Host.Run(async () =>
    {
        await DummyTests.DummyOn();
        var window = Start();
        var list = await Login(window, "Coach");
        // The first list's timer would tick before the new one's.
        await Task.Delay(2500);
        await list.Navigation.PopAsync();
        await Login(window, "Other coach");

        Plugin.BLE.TackleDummy.Current.Hit(75, 76);

        await Shown<PopupScore>(window);
    });

    static async Task<PlayerDataEntry> Entry(Window window, PlayerListPage list, string number, string name)
    {
        Click(list, "Add Player");
        var form = await Shown<PlayerDataEntry>(window);
        var entries = All<Entry>(form).ToList();
        entries[0].Text = number;
        entries[1].Text = name;
        entries[2].Text = "Ann";
        Button(form, "Save").SendClicked();
        return form;
    }

    [Fact]
    public Task AddPlayerSavesANewNumberAndAsksBeforeOverwriting() => Host.Run(async () =>
    {
        var window = Start();
        var list = await Login(window, "Coach");

        await Entry(window, list, "7", "Smith");
        await Shown(() => Listed(list).Count == 1);
        Assert.Equal("Smith", (await Pages.App.PlayerDB.GetPlayerAsyncStudID(7)).Name);

        await Entry(window, list, "8", "");
        await Shown<PlayerListPage>(window);
        Assert.Null(await Pages.App.PlayerDB.GetPlayerAsyncStudID(8));

        Host.AlertAnswer = false;
        var form = await Entry(window, list, "7", "Jones");
        await Shown(() => Host.Alerts.Contains("Overwite exisiting Player?: Are You Sure?"));
        Assert.Same(form, Top(window));

        Host.AlertAnswer = true;
        Button(form, "Save").SendClicked();
        await Shown<PlayerListPage>(window);
        var players = await Pages.App.PlayerDB.GetPlayerAsync();
        Assert.Equal("Jones", Assert.Single(players).Name);
    });

    [Fact]
    public Task EditPlayerSavesTheRow() => Host.Run(async () =>
    {
        var window = Start();
        var list = await WithPlayers(window, new Player { studId = 7, Name = "Smith" });

        Button(Row(list.FindByName<ListView>("PlayerListView"), Listed(list)[0]), "\uf044").SendClicked();
        var edit = await Shown<PopupEdit>(window);
        All<Entry>(edit).ElementAt(1).Text = "Smyth";
        Button(edit, "Save").SendClicked();

        await Shown<PlayerListPage>(window);
        Assert.Equal("Smyth", (await Pages.App.PlayerDB.GetPlayerAsyncStudID(7)).Name);
        await Shown(() => Listed(list)[0].Name == "Smyth");
    });

    [Fact]
    public Task DeletePlayerRemovesThePlayerAndScoresOnlyOnYes() => Host.Run(async () =>
    {
        var window = Start();
        var list = await WithPlayers(window, new Player { studId = 7, Name = "Smith" }, new Player { studId = 8, Name = "Jones" });
        await Pages.App.PlayerDB.SaveScoresAsync(new Scores { studId = 7, Impactscore = 80 });
        await Pages.App.PlayerDB.SaveScoresAsync(new Scores { studId = 8, Impactscore = 60 });
        var rows = list.FindByName<ListView>("PlayerListView");

        Host.AlertAnswer = false;
        Button(Row(rows, Listed(list)[0]), "\uf1f8").SendClicked();
        await Shown(() => Host.Alerts.LastOrDefault() == "Delete Player?: Are You Sure?");
        Assert.Equal(2, (await Pages.App.PlayerDB.GetPlayerAsync()).Count);

        Host.AlertAnswer = true;
        Button(Row(rows, Listed(list)[0]), "\uf1f8").SendClicked();
        await Shown(() => Listed(list).Count == 1);
        Assert.Equal(8, Assert.Single(await Pages.App.PlayerDB.GetPlayerAsync()).studId);
        Assert.Equal(8, Assert.Single(await Pages.App.PlayerDB.GetScoresAsync()).studId);
    });

    [Fact]
    public Task SearchListsPlayersWhoseLastNameStartsWithTheText() => Host.Run(async () =>
    {
        var window = Start();
        var list = await WithPlayers(window, new Player { studId = 1, Name = "Smith" }, new Player { studId = 2, Name = "Smyth" }, new Player { studId = 3, Name = "Osmond" });

        All<SearchBar>(list).Single().Text = "Sm";

        await Shown(() => Listed(list).Count == 2);
        Assert.All(Listed(list), p => Assert.StartsWith("Sm", p.Name));
    });
}
