/*
 * Three check view options numbered 0 to 2; Default is 0.
 */
namespace Cydevel.Core.Database.ApplicationDatabase.Entities
{
    public enum CheckViewType
    {
        Default = 0,
        WithoutImages = 1,
        OptimizationManyAddings = 2,
    }
}
