/*
 * Three implicit values 0 to 2, so reordering the members changes their numbers.
 */
namespace Cydevel.Core.Api.Cydevel.Data
{
    public enum ProductRatingMode
    {
        RegularAndComposite,
        RegularAndComponent,
        ComponentOnly,
    }
}
