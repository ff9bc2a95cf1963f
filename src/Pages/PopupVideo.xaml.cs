/*
 * Shows a popup that plays the video at the result's ReturnData path and displays its wrap-up and
 * impact scores, each with a colored box. The button closes the popup with a true result.
 */
using CommunityToolkit.Maui.Views;
using Plugin.BLE.Abstractions.EventArgs;
using System;

namespace MimeTor.Pages;

public partial class PopupVideo : Popup
{
    private PopupResult _result;
    public PopupVideo(PopupResult result)
    {
        InitializeComponent();

        // Loop Play Video
        _result = result;
        // ReturnData is used directly as a file path; the null-forgiving operator only silences
        // the compiler, so a null value is not checked here.
        string path = _result.ReturnData!;
        previewVideofile.Source = CommunityToolkit.Maui.Views.MediaSource.FromFile(path);
        previewVideofile.IsVisible = true;
        previewVideofile.ShouldAutoPlay = true;
        previewVideofile.Play();

        wrapvalue1.Text = _result.Wrapupscore.ToString();
        impactvalue1.Text = _result.Impactscore.ToString();
        // The threshold is strict: a score of 69 gives red, and 70 gives lime.
        if (_result.Wrapupscore < 70)
            wrapbox.Color = Colors.Red;
        else
            wrapbox.Color = Colors.Lime;
        if (_result.Impactscore < 70)
            impactbox.Color = Colors.Red;
        else
            impactbox.Color = Colors.Lime;
    }

    private void Button_Clicked(object sender, EventArgs e)
    {
        Close(true);
    }
}
