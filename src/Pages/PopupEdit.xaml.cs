/*
 * Modal MAUI page for editing a Player: saving writes the bound Player through App.PlayerDB before
 * closing. PopupResult holds a string and two integer scores.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using MimeTor;

namespace MimeTor.Pages;

public partial class PopupEdit : ContentPage
{
	public PopupEdit(Player player)
	{
		InitializeComponent();
	}

    async void Button_Clicked(object sender, EventArgs e)
    {
        Player player = (Player)BindingContext; 

        // Blank or whitespace-only names skip the save, yet the modal still closes.
        if (!String.IsNullOrWhiteSpace(player.Name))
        {
            await App.PlayerDB.SavePlayerAsync(player);
        }

        await Navigation.PopModalAsync();
    }

    /// <summary>
    /// Closes the modal without saving.
    /// </summary>
    async void Button_Clicked_1(object sender, EventArgs e)
    {
        await Navigation.PopModalAsync();
    }

}

public class PopupResult
{
    public string ReturnData { get; set; }
    public int Wrapupscore{ get; set; }
    public int Impactscore { get; set; }
}
