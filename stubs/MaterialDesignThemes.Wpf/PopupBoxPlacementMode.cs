// Stand-in for MaterialDesignThemes.Wpf.PopupBoxPlacementMode: where a PopupBox opens its popup.
namespace MaterialDesignThemes.Wpf
{
    public enum PopupBoxPlacementMode
    {
        Undefined,
        BottomAndAlignRightEdges,
    }
}
