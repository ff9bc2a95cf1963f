namespace MimeTor.Pages;

public partial class PlayerDataEntry : ContentPage
{
    public PlayerDataEntry()
    {
        InitializeComponent();
    }

    private async void Save_Clicked(object sender, EventArgs e)
    {
        // The caller must set a Player as BindingContext; the entries edit that object directly.
        Player player = (Player)BindingContext;
        if (await App.PlayerDB.GetPlayerAsyncStudID(player.studId) == null)  // if player doesnt already exist, save to database
        {
            if (!string.IsNullOrWhiteSpace(player.Name)) //Makes sure there is a name for the Player before saving
            {
                await App.PlayerDB.SavePlayerAsync(player);
            }
            // The form closes even when a blank last name meant nothing was saved.
            await Navigation.PopAsync();
        }
        else   //if player exists, ask the user if they want to overwrite entry.
        {
            if (await DisplayAlert("Overwite exisiting Player?", "Are You Sure?", "Yes", "No"))
            {
                if (!string.IsNullOrWhiteSpace(player.Name)) //Makes sure there is a name for the Player before saving
                {
                    player.Id = (await App.PlayerDB.GetPlayerAsyncStudID(player.studId)).Id;
                    await App.PlayerDB.UpdatePlayerAsync(player);
                }
                // Answering No skips this pop, so the form stays open for further editing.
                await Navigation.PopAsync();
            }
        }


    }

    private async void Cancel_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
}
