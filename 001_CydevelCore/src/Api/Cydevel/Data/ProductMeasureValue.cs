namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
	/// Тэг 1197
    /// Единица измерения
    /// </summary>
    public enum ProductMeasureValue
    {
        /// <summary>
        /// Штука
        /// </summary>
        Pcs = 0,

        /// <summary>
        /// Грамм
        /// </summary>
        Gram = 10,

        /// <summary>
        /// Килограмм
        /// </summary>
        Kilogram = 11,

        /// <summary>
        /// Тонна
        /// </summary>
        Ton = 12,

        /// <summary>
        /// Сантиметр
        /// </summary>
        Centimeter = 20,

        /// <summary>
        /// Дециметр
        /// </summary>
        Decimeter = 21,

        /// <summary>
        /// Метр
        /// </summary>
        Meter = 22,

        /// <summary>
        /// Квадратный сантиметр
        /// </summary>
        SquareCentimeter = 30,

        /// <summary>
        /// Квадратный дециметр
        /// </summary>
        SquareDecimeter = 31,

        /// <summary>
        /// Квадратный метр
        /// </summary>
        SquareMeter = 32,

        /// <summary>
        /// Миллилитр
        /// </summary>
        Milliliter = 40,

        /// <summary>
        /// Литр
        /// </summary>
        Liter = 41,

        /// <summary>
        /// Кубический метр
        /// </summary>
        CubicMeter = 42,

        /// <summary>
        /// Киловатт-час
        /// </summary>
        KilowattHour = 50,

        /// <summary>
        /// Гкал
        /// </summary>
        GigaCalorie = 51,

        /// <summary>
        /// Сутки (день)
        /// </summary>
        Day = 70,

        /// <summary>
        /// Час
        /// </summary>
        Hour = 71,

        /// <summary>
        /// Минута
        /// </summary>
        Minute = 72,

        /// <summary>
        /// Секунда
        /// </summary>
        Second = 73,

        /// <summary>
        /// Килобайт
        /// </summary>
        KiloByte = 80,

        /// <summary>
        /// Мегабайт
        /// </summary>
        MegaByte = 81,

        /// <summary>
        /// Гигабайт
        /// </summary>
        GigaByte = 82,

        /// <summary>
        /// Терабайт
        /// </summary>
        TeraByte = 83,

        /// <summary>
        /// Иная единица измерения
        /// </summary>
        Other = 255
    }
}
