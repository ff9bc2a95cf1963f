namespace MimeTor.Pages;

public partial class LoginPage : ContentPage
{
    /// <summary>
    /// The coach's name, and whether one was given; saved scores carry the coach only then.
    /// </summary>
    public static (string, bool) User { get; private set; } = ("", false);

    public LoginPage()
    {
        InitializeComponent();
    }

    private async void Login_Clicked(object sender, EventArgs e)
    {
        User = (CoachName.Text, !string.IsNullOrWhiteSpace(CoachName.Text));
        await Navigation.PushAsync(new PlayerListPage());
    }
}
