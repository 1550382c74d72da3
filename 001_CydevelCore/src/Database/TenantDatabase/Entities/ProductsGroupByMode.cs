namespace Cydevel.Core.Database.TenantDatabase.Entities
{
    /// <summary>
    /// ByCategory = 0 is the default grouping.
    /// </summary>
    public enum ProductsGroupByMode
    {
        // Разбить по категориям
        ByCategory = 0,
        // Разбить по единицам измерения
        ByUnit = 1
    }
}
