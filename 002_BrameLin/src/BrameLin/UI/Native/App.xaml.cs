/*
 * Creates each app window with MainPage as its content and BrameLin as its title.
 */
namespace BrameLin.UI.Native;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        return new Window(new MainPage())
        {
            Title = "BrameLin",
        };
    }
}
