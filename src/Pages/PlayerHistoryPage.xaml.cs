/*
 * Shows the scores of the Player held in the page's BindingContext, loaded from App.PlayerDB, and
 * lets each row be played in a popup, shared as a file or deleted. The list is filled when the
 * ItemId query property is set and again in OnAppearing; both cast BindingContext to Player, so a
 * Player must be set first. After a deletion, the handler re-queries GetScoresAsyncMore with the
 * row's studId so the list matches the database.
 */
using System;
using System.Linq;
using System.IO;
using CommunityToolkit.Maui.Views;
using Microcharts;
using Microsoft.Maui.ApplicationModel.DataTransfer;


namespace MimeTor.Pages;

[QueryProperty(nameof(ItemId), nameof(ItemId))]
public partial class PlayerHistoryPage : ContentPage
{
    string videofile;

    public PlayerHistoryPage()
    {
        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        var player  = (Player)BindingContext;
        var scoresall = await App.PlayerDB.GetScoresAsyncMore(player.studId);
        playerListView.ItemsSource = scoresall;
    }
    async void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        
        if (e.CurrentSelection != null)
        {
            // Only the first selected item is used; any non-Scores selection is ignored.
            var currentSelection = e.CurrentSelection.FirstOrDefault() as Scores;
            if (currentSelection == null)
                return;

           
            playerListView.ItemsSource = await App.PlayerDB.GetScoresAsyncMore(currentSelection.studId);


        }
    }

    public string ItemId
    {
        set
        {
            LoadPlayer(value);
        }
    }
    async void ViewClickedCommand(object sender, EventArgs e)
    {
        // Each row's button inherits that row's Scores object as its BindingContext.
        Scores score = (Scores)((Button)sender).BindingContext;

        PopupResult popupResult = new()
        {
            ReturnData = score.Videofile,
            Impactscore = score.Impactscore,
            Wrapupscore = score.Wrapupscore,
        };

        // The popup gets the stored video path plus both scores.
        await this.ShowPopupAsync(new PopupVideo(popupResult));
    }


    async void ShareClickedCommand(object sender, EventArgs e)
    {
        Scores score = (Scores)((Button)sender).BindingContext;
        

       

        // The title is the numeric studId as text, and the shared file is the stored video path.
        ShareFileRequest shareRequest = new()
        {
            Title = Convert.ToString(score.studId),
            File = new ShareFile(score.Videofile)
        };

        

        await Share.RequestAsync(shareRequest);
    }

    async void DeleteClickedCommand(object sender, EventArgs e)
    {
        var clickedButton = (Button)sender;

        Scores item = (Scores)clickedButton.BindingContext;
        await App.PlayerDB.DeleteScoresAsync(item);

        playerListView.ItemsSource = await App.PlayerDB.GetScoresAsyncMore(item.studId);
    }

    private async void LoadPlayer(string itemId)
    {
        try
        {
            // The parsed value is discarded, so a non-numeric itemId throws and ends in the catch,
            // as does a null BindingContext.
            Convert.ToInt32(itemId);
            var player = (Player)BindingContext;
            playerListView.ItemsSource = await App.PlayerDB.GetScoresAsyncMore(player.studId);
        }
        catch (Exception)
        {
            Console.WriteLine("Failed to load player.");
        }
    }
    async void CloseImageView(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    async void OnDelete(object sender, EventArgs e)
    {
        // Here the row arrives through CommandParameter, not BindingContext.
        Scores score = (Scores)((MenuItem)sender).CommandParameter;
        await App.PlayerDB.DeleteScoresAsync(score);
        playerListView.ItemsSource = await App.PlayerDB.GetScoresAsyncMore(score.studId);
    }
}
