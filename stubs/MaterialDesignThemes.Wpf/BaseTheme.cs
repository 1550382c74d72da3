// Stand-in for MaterialDesignThemes.Wpf.BaseTheme: the theme a dialog takes (only the value the app uses).
namespace MaterialDesignThemes.Wpf
{
    public enum BaseTheme
    {
        Inherit,
    }
}
