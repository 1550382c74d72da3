namespace Cydevel.Core.Features.Infrastructure
{
    /// <summary>
    /// Unknown is zero, so a default or unset value never maps to a real view.
    /// </summary>
    public enum CydevelView
    {
        Unknown = 0,

        // Базовая структура
        Base,

        // Отложенные продажи
        Deferred,

        // Общие
        Home,
        Scanner,
        Guide,
        Options,

        // Трейдпоинт на ладони (а также дополнительные экраны)
        TradePointsSales,
        MySales,
        Checks,
        Refund,
        Store,
        Sale,
        BonusCard,
        Gift,

        // Интернет-магазин
        Orders,

        // Складской учет
        Stocktake,
        StocktakeStore,
        StoreDocuments,

        // Фискализация
        Fiscal,

        // Статистика
        Statistics,
    }
}
