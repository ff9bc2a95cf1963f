/*
 * Shows the stored players in a list, lets the user add, edit, delete and search them, and watches
 * a BLE link while the page is on screen. The constructor builds two toolbar items: one opens an
 * entry form bound to a new Player, and the other shows the connection state and opens SensCfg.
 * OnAppearing reloads the list and starts a five-second timer that polls the BLE_Thread singleton
 * for a new play result, saves it as a ScoreLog and shows it in a popup. OnDisappearing and row
 * selection stop that timer. The delete, edit and search handlers each query App.PlayerDB again
 * and replace the list's ItemsSource.
 */
using MimeTor.Helpers;


namespace MimeTor.Pages
{
    public partial class PlayerListPage : ContentPage
    {
        /// <summary>
        /// Kept as a field so the timer tick can change its text and icon after construction.
        /// </summary>
        ToolbarItem BLEStatus;
        /// <summary>
        /// Null until the page first appears, then replaced on every OnAppearing.
        /// </summary>
        IDispatcherTimer? timer;

        public PlayerListPage()
        {
            InitializeComponent();

            var AddPlayerBtn = new ToolbarItem
            {
                Text = "Add Player"
            };

            // The Player starts empty, and this page does not save it itself.
            AddPlayerBtn.Clicked += async (sender, e) =>
            {

                // Player prototype to be bound to the form.
                var player = new Player();
                await Navigation.PushAsync(new PlayerDataEntry
                {
                    BindingContext = player
                });
                


            };

            BLEStatus = new ToolbarItem
            {
                IconImageSource = "NoWireless.png",
                Text = "Not Connected"
            };

            BLEStatus.Clicked += async (sender, a) =>
            {
                await Navigation.PushAsync(new SensCfg());
            };

            ToolbarItems.Add(AddPlayerBtn);

            ToolbarItems.Add(BLEStatus);

        }

        /*
         * Called before the object is on screen. should be no expensive or db opperations here.
         * db opperation is the call for player list.
         * this will initialize the page with an inital call to the database for the player list.
         */
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Loads the players and displays them on screen.
            List<Player> playerlist = await App.PlayerDB.GetPlayerAsync();

            // On a null result the list keeps whatever ItemsSource it already had.
            if (playerlist != null)
            {
                PlayerListView.ItemsSource = playerlist;
            }
            

            // Stopping the old timer before replacing it keeps a page that appears again from
            // running two polling loops at once.
            timer?.Stop();
            timer = Dispatcher.CreateTimer();
            timer.Interval = TimeSpan.FromSeconds(5);
            // Each tick stops early while timers are disabled or before Statics.TimersDelay, then
            // refreshes the status item. It only goes on when the play id is not negative and
            // Play_LastID_CheckAndUpdate returns true for it.
            timer.Tick += async (s, e) =>
            {
                // return if timers are diabled
                if (!await Statics.TimersEnabledGet()) { return; }

                //check the delay for success connection
                if (DateTime.Now < Statics.TimersDelay) { return; }
                

                WiBle.BLE_Thread ble = WiBle.BLE_Thread.Instance();

                int playid = await ble.Play_ID();

                // The status refresh runs on every tick that passes the first two checks, even
                // when there is no new play.
                if (!ble.BLEConnected) 
                {
                    BLEStatus.Text = "Not Connected";
                    BLEStatus.IconImageSource = "nowireless.png";
                }
                else
                {
                    BLEStatus.Text = "Connected";
                    BLEStatus.IconImageSource = "wireless.png";
                }


                if (playid < 0) { return; }

                if (!await WiBle.BLE.Play_LastID_CheckAndUpdate(playid)) { return; }


                short[]? holder = await ble.Play_LastResult();

                // At least two values are needed: holder[0] becomes the impact score, holder[1]
                // the wrap-up score, and the whole array is stored in the log.
                if (holder == null || holder.Length < 2) { return; }


                //display a window
                PopupResult popupResult = new()
                {
                    Impactscore = holder[0],
                    Wrapupscore = holder[1]
                };

                //capture data for DB
                ScoreLog savelog = new()
                {
                    Coach = LoginPage.User.Item1,
                    Name = "Rand",
                    index = 0,
                    Data = holder
                };

                // The log is awaited before the popup is pushed, so the result is stored first.
                await App.PlayerDB.SaveLogAsync(savelog);

                await Navigation.PushModalAsync(new PopupScore(popupResult));

            };
            
            timer.Start();

            

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            timer?.Stop();
        }

        async void OnSelectionChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                // Polling stops here so no score popup lands over the scores page; OnAppearing
                // starts a fresh timer on return.
                timer.Stop();
                await Navigation.PushAsync(new PlayerScoresPage
                {
                    BindingContext = e.SelectedItem as Player
                });
            }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            var MyButton = (Button)sender;
            var player = (Player)MyButton.BindingContext;
          

            bool answer = await DisplayAlert("Delete Player?", "Are You Sure?", "Yes", "No");

            if (answer == true) 
            {
                // Removes the player's scores.
                List<Scores> score = await App.PlayerDB.GetScoresAsyncMore(player.studId);
                // The player's scores are removed one at a time, by studId, before the player row
                // itself.
                for (int i = 0; i < score.Count; i++)
                {
                    await App.PlayerDB.DeleteScoresAsync(score[i]);
                }

                // Removes the player.
                await App.PlayerDB.DeletePlayerAsync(player);
                // The list is reloaded from the database rather than edited in place.
                PlayerListView.ItemsSource = await App.PlayerDB.GetPlayerAsync();
            }
        }

        async void Button_Clicked_1(object sender, EventArgs e) 
        {

            var MyButton = (Button)sender;
            var player = (Player)MyButton.BindingContext;

            await Navigation.PushModalAsync(new PopupEdit(player)
            {
                BindingContext = player
            });

            // Loads the players and displays them on screen.
            PlayerListView.ItemsSource = await App.PlayerDB.GetPlayerAsync();
        }
        async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {

            // Each text change runs a new database query with the whole current search text.
            PlayerListView.ItemsSource = await App.PlayerDB.GetPlayerAsyncStudName(e.NewTextValue);



        }
    }
}
