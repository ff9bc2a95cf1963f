/*
 * Starts on a login page inside navigation and publishes the injected player database statically.
 */
namespace MimeTor.Pages;

public class App : Application
{
    public static PlayerDatabase PlayerDB { get; private set; }

    public App(PlayerDatabase playerDatabase)
    {
        MainPage = new NavigationPage(new LoginPage());

        PlayerDB = playerDatabase;
    }
}
