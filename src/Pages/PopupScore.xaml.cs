/*
 * Shows the wrap-up and impact scores from a PopupResult as text on a modal page, and closes the
 * page when its button is clicked.
 */
using System;
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Views;

namespace MimeTor.Pages
{
    public partial class PopupScore : ContentPage
    {
        private PopupResult _result;
        public PopupScore(PopupResult result)
        {
            InitializeComponent();
            _result = result;
            wrapvalue1.Text = _result.Wrapupscore.ToString();
            impactvalue1.Text = _result.Impactscore.ToString();
        }

        async void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // Removes the top modal page, which is this one when it was shown modally.
            await Navigation.PopModalAsync();
        }
    }
}
