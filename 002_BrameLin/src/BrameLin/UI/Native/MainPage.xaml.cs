/*
 * Content page that loads its XAML-defined layout on construction.
 */
namespace BrameLin.UI.Native;

public partial class MainPage : ContentPage
{
    public MainPage()
    {
        InitializeComponent();
    }
}
