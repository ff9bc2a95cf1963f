using MauiHost;
using MimeTor.Helpers;
using MimeTor.Pages;
using Plugin.BLE;
using WiBle;
using Xunit;
using static MimeTor.Tests.Ui;

namespace MimeTor.Tests;

// What the app does with the simulated TackleDevice_1, through its own BLE_Thread.
public class DummyTests
{
    static TackleDummy Dummy => TackleDummy.Current;

    public static async Task DummyOn()
    {
        Dummy.PoweredOn = true;
        await Shown(() => BLE_Thread.Instance().Play_ID().Result >= 0, 90);
    }

    static async Task DummyOff()
    {
        Dummy.PoweredOn = false;
        await Shown(() => BLE_Thread.Instance().Play_ID().Result < 0);
    }

    static string Log() => Path.Combine(
        Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsoluteFile.Path,
        "ScoresLog.txt");

    static (string, string) Shows(PopupScore popup) =>
        (popup.FindByName<Label>("impactvalue1").Text, popup.FindByName<Label>("wrapvalue1").Text);

    [Fact]
    public Task StatusShowsWhetherTheDummyIsConnected() => Host.Run(async () =>
    {
        await DummyOn();
        var list = await Login(Start(), "Coach");
        var status = list.ToolbarItems[1];
        await Shown(() => status.Text == "Connected");

        Dummy.PoweredOn = false;
        await Shown(() => status.Text == "Not Connected", 30);

        await DummyOn();
        await Shown(() => status.Text == "Connected");
    });

    [Fact]
    public Task HitOnTheListPageIsLoggedAndShownOnce() => Host.Run(async () =>
    {
        await DummyOn();
        var window = Start();
        await Login(window, "Coach");

        Dummy.Hit(85, 64, [101, 102, 103, 104, 105, 106], [107, 108, 109, 110, 111, 112]);

        var popup = await Shown<PopupScore>(window);
        Assert.Equal(("85", "64"), Shows(popup));
        Assert.Contains("101,102,103,104,105,106,107,108,109,110,111,112\r\n", File.ReadAllText(Log()));
        Button(popup, "Close").SendClicked();
        await Shown<PlayerListPage>(window);
        await Task.Delay(6000);
        Assert.IsType<PlayerListPage>(Top(window));
    });

    [Fact]
    public Task HitOnTheScoresPageIsSavedForThePlayerWithTheCoach() => Host.Run(async () =>
    {
        await DummyOn();
        var window = Start();
        await ScoresPage(window, new Player { studId = 9, Name = "Brown" });

        Dummy.Hit(90, 40, [1, 2, 3, 4, 5, 6]);

        var popup = await Shown<PopupScore>(window);
        Assert.Equal(("90", "40"), Shows(popup));
        var row = Assert.Single(await Pages.App.PlayerDB.GetScoresAsyncMore(9));
        Assert.Equal(("Brown", "Coach", 90, 40), (row.Name, row.Coach, row.Impactscore, row.Wrapupscore));
    });

    [Fact]
    public Task HitAfterLeavingAPlayerIsSavedForTheNextOneOnly() => Host.Run(async () =>
    {
        await DummyOn();
        var window = Start();
        var list = await WithPlayers(window, new Player { studId = 21, Name = "Adams" }, new Player { studId = 34, Name = "Baker" });
        var rows = list.FindByName<ListView>("PlayerListView");
        rows.SelectedItem = Listed(list).Single(p => p.studId == 21);
        var page = await Shown<PlayerScoresPage>(window);
        for (int i = 0; i < 2; i++)
        {
            Dummy.Hit(60, 61);
            Button(await Shown<PopupScore>(window), "Close").SendClicked();
            await Shown<PlayerScoresPage>(window);
        }
        Button(page, "Close").SendClicked();
        await Shown<PlayerListPage>(window);
        rows.SelectedItem = Listed(list).Single(p => p.studId == 34);
        await Shown<PlayerScoresPage>(window);

        Dummy.Hit(62, 63);

        await Shown<PopupScore>(window);
        Assert.Equal(62, Assert.Single(await Pages.App.PlayerDB.GetScoresAsyncMore(34)).Impactscore);
        Assert.Equal(2, (await Pages.App.PlayerDB.GetScoresAsyncMore(21)).Count);
    });

    [Fact]
    public Task RecordVideoWithTheDummyOffAlertsAndPollingResumes() => Host.Run(async () =>
    {
        await DummyOn();
        var window = Start();
        var page = await ScoresPage(window, new Player { studId = 5, Name = "Grey" });
        await DummyOff();

        Button(page, "Start Recording").SendClicked();

        await Shown(() => Host.Alerts.LastOrDefault() == "Error: Dummy not connected yet. Check power and retry");
        Assert.True(await Statics.TimersEnabledGet());
        await DummyOn();
        Dummy.Hit(70, 71);
        Assert.Equal(("70", "71"), Shows(await Shown<PopupScore>(window)));
    });

    [Fact]
    public Task RecordVideoCancelledLetsPollingResume() => Host.Run(async () =>
    {
        await DummyOn();
        var window = Start();
        var page = await ScoresPage(window, new Player { studId = 3, Name = "Black" });
        Host.CameraCancels = true;
        try
        {
            Button(page, "Start Recording").SendClicked();

            Dummy.Hit(55, 56);
            Assert.Equal(("55", "56"), Shows(await Shown<PopupScore>(window)));
        }
        finally { Host.CameraCancels = false; }
    });

    [Fact]
    public Task RecordVideoSavesTheCameraFileWithTheScores() => Host.Run(async () =>
    {
        await DummyOn();
        var window = Start();
        var page = await ScoresPage(window, new Player { studId = 6, Name = "White" });
        Dummy.Hit(66, 77);
        Button(await Shown<PopupScore>(window), "Close").SendClicked();
        await Shown<PlayerScoresPage>(window);

        Button(page, "Start Recording").SendClicked();

        await Shown<PopupScore>(window);
        var row = Assert.Single(await Pages.App.PlayerDB.GetScoresAsyncMore(6), s => s.Videofile != null);
        Assert.Equal((66, 77), (row.Impactscore, row.Wrapupscore));
        Assert.Equal(Path.Combine(FileSystem.AppDataDirectory, row.VideoName!), row.Videofile);
        Assert.True(File.Exists(row.Videofile));
    });

    [Fact]
    public Task SensorCheckShowsEachReadingLessItsBaseline() => Host.Run(async () =>
    {
        await DummyOn();
        var window = Start();
        var list = await Login(window, "Coach");
        Dummy.Pressure = [400, 400, 400, 400, 400, 400];

        ((IMenuItemController)list.ToolbarItems[1]).Activate();

        var check = await Shown<SensCfg>(window);
        var labels = new[] { "S1", "S2", "S3", "S4", "S5", "S6" }.Select(check.FindByName<Label>).ToArray();
        await Shown(() => labels[0].Text == "Ensure no air in pads");
        Button(check, "OK").SendClicked();
        await Shown(() => labels[0].Text.StartsWith("-30"), 20);
        Dummy.Pressure = [450, 420, 431, 429, 400, 300];
        await Shown(() => labels[0].Text.StartsWith("20"));
        Assert.Equal("20\t,\t450\t F T", labels[0].Text);
        Assert.Equal(["20", "-10", "1", "-1", "-30", "-130"], labels.Select(l => l.Text.Split('\t')[0]));
        Assert.Equal([true, false, true, false, false, false], labels.Select(l => l.TextColor == Colors.Green));
    });
}

public class ByteRuleTests
{
    [Fact]
    public void Int16sAreLittleEndianSignedAndIgnoreATrailingByte() =>
        Assert.Equal([0x1234, -1], WiBle.Helpers.getInt16s([0x34, 0x12, 0xFF, 0xFF, 0x01]));

    [Fact]
    public void Int32sRoundTripLittleEndianWithTheSign()
    {
        byte[] bytes = WiBle.Helpers.setInt32s([1, -1, 0x12345678]);
        Assert.Equal([1, 0, 0, 0, 0xFF, 0xFF, 0xFF, 0xFF, 0x78, 0x56, 0x34, 0x12], bytes);
        Assert.Equal([1, -1, 0x12345678], WiBle.Helpers.getInt32s([.. bytes, 0x01]));
    }

    [Fact]
    public Task EachNewPlayIdIsReportedOnce() => Host.Run(async () =>
    {
        await DummyTests.DummyOn();
        int current = await BLE_Thread.Instance().Play_ID();

        Assert.True(await BLE.Play_LastID_CheckAndUpdate(current + 1));
        Assert.False(await BLE.Play_LastID_CheckAndUpdate(current + 1));
        Assert.True(await BLE.Play_LastID_CheckAndUpdate(current));
    });
}
