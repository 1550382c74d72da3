// Stand-in for MaterialDesignThemes.Wpf.ColorZoneMode: which colours a ColorZone takes.
namespace MaterialDesignThemes.Wpf
{
    public enum ColorZoneMode
    {
        Standard,
        PrimaryMid,
    }
}
