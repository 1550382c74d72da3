namespace Cydevel.Wpf.Helpers
{
    /// <summary>
    /// Ids of the price list's toolbar buttons (<see cref="ToolbarButtonModel.Id"/>).
    /// </summary>
    public enum ToolbarItemId
    {
        Update = 1,
        Sort,
        SelectingMode,
        SortingMode,
        Print,
        CancelSorting,
        CancelSelecting,
        Hide,
        Show
    }
}
