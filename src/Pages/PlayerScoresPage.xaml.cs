/*
 * Shows one player's scoring screen and turns play results read over BLE into saved score records.
 * While the page is visible, a dispatcher timer polls the device every five seconds. When
 * Play_LastID_CheckAndUpdate accepts the current play ID, the last result is read: its first value
 * is the impact score and its second is the wrap-up score. These are saved as a Scores row and a
 * raw ScoreLog, and then a score popup is pushed. Recording a video pauses polling through the
 * shared enabled flag in Statics and the timer itself, copies the clip into app data and saves the
 * next result with its path.
 */
using CommunityToolkit.Maui.Views;
using MimeTor.Helpers;
using WiBle;

namespace MimeTor.Pages;

[QueryProperty(nameof(ItemId), nameof(ItemId))]
public partial class PlayerScoresPage : ContentPage
{


    /// <summary>
    /// Created anew on each appearance and stopped on disappearance; the record and close handlers
    /// also stop and restart it.
    /// </summary>
    private IDispatcherTimer timer;

    FileMediaSource videofile;

    
    /// <summary>
    /// Set by RecordVideo from the player's name, student ID and a timestamp, while the saved score
    /// stores the path built from the captured file's own name.
    /// </summary>
    string videofilepath;
    string playerfilename;

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // BindingContext must already hold a Player, or the cast throws; the tick handler captures
        // this instance.
        Player player = (Player)BindingContext;
        timer = Dispatcher.CreateTimer();
        timer.Interval = TimeSpan.FromSeconds(5.0);
        // Each tick does nothing while polling is disabled or before TimersDelay, so a recording
        // in progress and the two seconds after it produce no timer save.
        timer.Tick += async delegate
        {
            if (!await MimeTor.Helpers.Statics.TimersEnabledGet())
            {
                return;
            }
            if (DateTime.Now < MimeTor.Helpers.Statics.TimersDelay)
            {
                return;
            }
            BLE_Thread ble = BLE_Thread.Instance();
            // A negative ID is treated as no device; otherwise the shared BLE helper decides
            // whether this ID is new.
            int playid = await ble.Play_ID();
            if (playid >= 0 && await BLE.Play_LastID_CheckAndUpdate(playid))
            {
                short[] PRet = await ble.Play_LastResult();
                if (PRet != null && PRet.Length >= 2)
                {
                    // The result array is ordered impact then wrap-up; any values past index 1 are
                    // kept only in the log.
                    short wrapvalue = PRet[1];
                    short impactvalue = PRet[0];
                    PopupResult result = new PopupResult
                    {
                        Impactscore = impactvalue,
                        Wrapupscore = wrapvalue
                    };
                    Scores scores = new Scores();
                    ScoreLog log = new ScoreLog();
                    scores.studId = player.studId;
                    scores.Wrapupscore = wrapvalue;
                    scores.Impactscore = impactvalue;
                    scores.Date = DateTime.Now;
                    scores.Name = player.Name;
                    // The second item of User decides whether the first is stored as the coach;
                    // otherwise Coach stays unset.
                    if (LoginPage.User.Item2)
                    {
                        scores.Coach = LoginPage.User.Item1;
                    }
                    log.Data = PRet;
                    log.Name = player.Name;
                    // An exception from either save ends this tick before the popup is pushed.
                    await App.PlayerDB.SaveScoresAsync(scores);
                    await App.PlayerDB.SaveLogAsync(log);

                    await Navigation.PushModalAsync(new PopupScore(result));

                }
            }
        };
        timer.Start();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Polling runs only while this page is visible; OnAppearing builds a fresh timer on
        // return.
        timer?.Stop();
    }

    /// <summary>
    /// Set through the QueryProperty attribute from the navigation query's ItemId key.
    /// </summary>
    public string ItemId
    {
        set
        {
            LoadPlayer(value);
        }
    }

    public PlayerScoresPage()
	{
		InitializeComponent();

    }

    void LoadPlayer(string itemId)
    {
        try
        {
            // Convert.ToInt32 throws on non-numeric text, which the catch reports to the console;
            // a null ID gives zero.
            int playernameid = Convert.ToInt32(itemId);
            Player player = (Player)BindingContext;

            

        }
        catch (System.Exception exception)
        {
            System.Console.WriteLine("Failed to load player.");
        }
    }

    void CaptureImage(object sender, EventArgs e)
    {
    }
    async void RecordVideo(object sender, EventArgs e)
    {
        // Polling is disabled first so that a tick firing during the camera session skips its
        // work.
        await MimeTor.Helpers.Statics.TimerEnabledSet(enable: false);
        Player player = (Player)BindingContext;
        string unique = DateTime.Now.ToString("-yyyy-MM-dd-T-HH-mm-ss");
        playerfilename = player.Name + player.studId.ToString() + unique + ".mp4";
        videofilepath = Path.Combine(FileSystem.Current.AppDataDirectory, playerfilename);
        timer.Stop();
        BLE_Thread ble = BLE_Thread.Instance();
        int playid = await ble.Play_ID();
        // With no play ID, polling is re-enabled with a two-second delay and nothing is recorded.
        if (playid < 0)
        {
            await DisplayAlert("Error", "Dummy not connected yet. Check power and retry", "OK");
            Thread.MemoryBarrier();
            await MimeTor.Helpers.Statics.TimerEnabledSet(enable: true);
            MimeTor.Helpers.Statics.TimersDelay = DateTime.Now + TimeSpan.FromSeconds(2);
            timer.Start();
            return;
        }
        if (MediaPicker.Default.IsCaptureSupported)
        {
            FileResult video = await MediaPicker.Default.CaptureVideoAsync();
            if (video != null)
            {
                // The clip is copied under the file name the picker returned, inside the app data
                // directory.
                var localFilePath = System.IO.Path.Combine(FileSystem.AppDataDirectory, video.FileName);

                using Stream sourceStream = await video.OpenReadAsync();
                using FileStream localFileStream = File.OpenWrite(localFilePath);

                await sourceStream.CopyToAsync(localFileStream);
                btnrecordVideo.IsEnabled = true;
                btnclose.IsEnabled = true;
                btnhistory.IsEnabled = true;

                // The device's last result is read only after the clip is copied, and it is saved
                // together with that clip's path.
                short[] PRet = await ble.Play_LastResult();
                // A result without both scores is dropped, as the timer drops it, and polling
                // resumes.
                if (PRet == null || PRet.Length < 2)
                {
                    await MimeTor.Helpers.Statics.TimerEnabledSet(enable: true);
                    timer.Start();
                    return;
                }
                short wrapvalue = PRet[1];
                short impactvalue = PRet[0];
                // The current play ID goes through the same check-and-update call the timer uses,
                // before polling is re-enabled.
                await BLE.Play_LastID_CheckAndUpdate(await ble.Play_ID());
                Thread.MemoryBarrier();

                Scores scores = new Scores();
                scores.studId = player.studId;
                scores.Wrapupscore = wrapvalue;
                scores.Impactscore = impactvalue;
                scores.Date = DateTime.Now;
                scores.Name = player.Name;
                scores.Videofile = localFilePath;
                scores.VideoName = video.FileName;
                if (LoginPage.User.Item2)
                {
                    scores.Coach = LoginPage.User.Item1;
                }

                ScoreLog log = new ScoreLog();
                log.Data = PRet;
                log.Coach = scores.Coach;
                log.Name = scores.Name;

                await App.PlayerDB.SaveScoresAsync(scores);
                await App.PlayerDB.SaveLogAsync(log);

                PopupResult returndata = new PopupResult
                {
                    ReturnData = videofile,
                    Impactscore = impactvalue,
                    Wrapupscore = wrapvalue,
                };

                await Navigation.PushModalAsync(new PopupScore(returndata));

                // Polling is enabled again but held off for two seconds, while the timer object
                // itself stays stopped here.
                Thread.MemoryBarrier();
                await MimeTor.Helpers.Statics.TimerEnabledSet(enable: true);
                MimeTor.Helpers.Statics.TimersDelay = DateTime.Now + TimeSpan.FromSeconds(2);
            }
        }
        // With no video (the camera cancelled or missing) polling resumes here; after a saved one
        // it resumes above, and the page's timer starts again when the score popup closes.
        if (!await MimeTor.Helpers.Statics.TimersEnabledGet())
        {
            await MimeTor.Helpers.Statics.TimerEnabledSet(enable: true);
            timer.Start();
        }
    }
    async void CloseImageView(object sender, EventArgs e)
    {
        // Polling stops before the page is popped.
        timer.Stop();
        await Navigation.PopAsync();
    }
    async void HistoryView(object sender, EventArgs e)
    {
        Player player = (Player)BindingContext;

        // When the player has no saved scores, the alert is shown and this page is popped as well,
        // instead of opening history.
        if ((await App.PlayerDB.GetScoresAsyncMore(player.studId)).Count == 0)
        {
            await DisplayAlert("Error", "This Player doesn't have Any Records", "Ok");
            await Navigation.PopAsync();
            return;
        }
        else
        {
            await Navigation.PushAsync(new PlayerHistoryPage
            {
                BindingContext = player,
            });
        }
    }
    async void OnDelete(object sender, EventArgs e)
    {
        // The menu item's CommandParameter must be a Scores row; it is deleted straight from the
        // database, and no list is refreshed here.
        var list_item = (Scores)((MenuItem)sender).CommandParameter;
        await App.PlayerDB.DeleteScoresAsync(list_item);
    }
}
