using CommunityToolkit.Maui.Views;
using MauiHost;
using MimeTor.Pages;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Xunit;
using static MimeTor.Tests.Ui;

namespace MimeTor.Tests;

public class HistoryTests
{
    static Player Green => new() { studId = 4, Name = "Green" };

    // The history of Green, who has two scores with videos; another player has one.
    static async Task<(Window, PlayerHistoryPage, CollectionView)> History()
    {
        var window = Start();
        foreach (var (id, impact, wrapup) in new[] { (4, 69, 70), (4, 85, 20), (3, 50, 50) })
        {
            var video = Path.Combine(FileSystem.AppDataDirectory, $"video{impact}.mp4");
            File.WriteAllBytes(video, []);
            await Pages.App.PlayerDB.SaveScoresAsync(new Scores { studId = id, Impactscore = impact, Wrapupscore = wrapup, Videofile = video });
        }
        var scores = await ScoresPage(window, Green);
        Button(scores, "History").SendClicked();
        var history = await Shown<PlayerHistoryPage>(window);
        var rows = history.FindByName<CollectionView>("playerListView");
        await Shown(() => rows.ItemsSource);
        return (window, history, rows);
    }

    static List<Scores> Listed(CollectionView rows) => ((IEnumerable<Scores>)rows.ItemsSource).ToList();

    [Fact]
    public Task HistoryWithoutRecordsAlertsAndClosesThePage() => Host.Run(async () =>
    {
        var window = Start();
        var scores = await ScoresPage(window, Green);

        Button(scores, "History").SendClicked();

        await Shown(() => Host.Alerts.LastOrDefault() == "Error: This Player doesn't have Any Records");
        await Shown<PlayerListPage>(window);
    });

    [Fact]
    public Task HistoryListsThePlayersScores() => Host.Run(async () =>
    {
        var (_, _, rows) = await History();

        Assert.Equal([69, 85], Listed(rows).Select(s => s.Impactscore));
    });

    [Fact]
    public Task PlayShowsTheVideoAndScoresRedBelowSeventy() => Host.Run(async () =>
    {
        var (window, history, rows) = await History();
        var score = Listed(rows)[0];

        Button(Row(rows, score), "\uf04b").SendClicked();

        var popup = (PopupVideo)(await Shown(() => Top(window) as ContentPage is { Content: PopupVideo p } ? p : null));
        Assert.Equal(score.Videofile, ((FileMediaSource)popup.FindByName<MediaElement>("previewVideofile").Source!).Path);
        Assert.Equal(("69", "70"), (popup.FindByName<Label>("impactvalue1").Text, popup.FindByName<Label>("wrapvalue1").Text));
        Assert.Equal(Color.FromRgb(255, 0, 0), popup.FindByName<BoxView>("impactbox").Color);
        Assert.Equal(Color.FromRgb(0, 255, 0), popup.FindByName<BoxView>("wrapbox").Color);
        Button(popup, "Close").SendClicked();
        await Shown(() => Top(window) == history);
    });

    [Fact]
    public Task ShareHandsTheVideoToTheShareSheet() => Host.Run(async () =>
    {
        var (_, _, rows) = await History();
        var score = Listed(rows)[1];

        Button(Row(rows, score), "\uf064").SendClicked();

        var request = (ShareFileRequest)await Shown(() => Host.LastShare);
        Assert.Equal(("4", score.Videofile), (request.Title, request.File.FullPath));
    });

    [Fact]
    public Task DeleteRemovesTheScore() => Host.Run(async () =>
    {
        var (_, _, rows) = await History();

        Button(Row(rows, Listed(rows)[0]), "\uf1f8").SendClicked();

        await Shown(() => Listed(rows).Count == 1);
        Assert.Equal(85, Assert.Single(await Pages.App.PlayerDB.GetScoresAsyncMore(4)).Impactscore);
    });

    [Fact]
    public async Task DataCallsNotReachedFromAPage()
    {
        var db = new PlayerDatabase(Path.Combine(Directory.CreateTempSubdirectory().FullName, Constants.DatabaseFilename));
        Assert.Null(await db.GetScoresAsync(4));
        await db.SaveScoresAsync(new Scores { studId = 4, Impactscore = 1 });
        await db.SaveScoresAsync(new Scores { studId = 4, Impactscore = 2 });
        Assert.Equal(1, (await db.GetScoresAsync(4)).Impactscore);
        await db.DeleteAllScoresAsync<Scores>();
        Assert.Empty(await db.GetScoresAsync());

        var home = Environment.GetEnvironmentVariable("HOME");
        var user = Directory.CreateTempSubdirectory();
        user.CreateSubdirectory("Documents");
        Environment.SetEnvironmentVariable("HOME", user.FullName);
        try
        {
            var path = new LocalFileHelper().GetLocalFilePath("x.db3");
            var expected = Path.Combine(user.FullName, "Library", "Databases");
            Assert.Equal(Path.Combine(expected, "x.db3"), Path.GetFullPath(path));
            Assert.True(Directory.Exists(expected));
        }
        finally { Environment.SetEnvironmentVariable("HOME", home); }
    }
}
