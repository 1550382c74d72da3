/*
 * Five themes numbered 0 to 4; Red is the default value.
 */
namespace Cydevel.Core.Database.ApplicationDatabase.Entities
{
    public enum AppThemeEnum
    {
        Red = 0,
        Blue = 1,
        Green = 2,
        Orange = 3,
        Gray = 4,
    }
}
