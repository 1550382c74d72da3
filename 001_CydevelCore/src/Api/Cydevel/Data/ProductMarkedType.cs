namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// Типы маркированных товаров
    /// </summary>
    public enum ProductMarkedType
    {
        /// <summary>
        /// Zero is the default for an unmarked product, so an uninitialised field reads as Normal.
        /// Every other member is a marking category and keeps its fixed number.
        /// </summary>
        Normal = 0,
        
        /// <summary>
        /// Алкогольная продукция
        /// </summary>
        AlcoholMarked = 1,

        /// <summary>
        /// Алкогольная продукция, не подлежащая маркировке
        /// </summary>
        AlcoholNotMarked = 2,

        /// <summary>
        /// Услуга
        /// </summary>
        Service = 3,

        /// <summary>
        /// Табак
        /// </summary>
        TobaccoMarked = 4,

        /// <summary>
        /// Обувь
        /// </summary>
        ShoesMarked = 5,

        /// <summary>
        /// Лекарства
        /// </summary>
        MedicineMarked = 6,

        /// <summary>
        /// Шины
        /// </summary>
        TyresMarked = 7,

        /// <summary>
        /// Парфюмерная продукция
        /// </summary>
        PerfumeMarked = 8,

        /// <summary>
        /// Фото
        /// </summary>
        PhotosMarked = 9,

        /// <summary>
        /// Легпром
        /// </summary>
        LightIndustryMarked = 10,

        /// <summary>
        /// Табачная продукция
        /// </summary>
        TobaccoProductsMarked = 11,

        /// <summary>
        /// Товар молочной группы(не упакованный)
        /// </summary>
        DairyMarked = 12,

        /// <summary>
        /// Товар из воды
        /// </summary>
        WaterMarked = 13,

        /// <summary>
        /// Велосипеды и велорамы
        /// </summary>
        BikeMarked = 14,

        /// <summary>
        /// Ювелирные изделия
        /// </summary>
        JewelryMarked = 15,
    }
}
