namespace Cydevel.Core.Database.ApplicationDatabase.Entities
{
    /// <summary>
    /// WithImages = 0 is the default.
    /// </summary>
    public enum ProductsViewMode
    {
        // Отображать товары вместе с изображениями
        WithImages = 0,
        // Отображать товары без изображений
        WithoutImages = 1
    }
}
