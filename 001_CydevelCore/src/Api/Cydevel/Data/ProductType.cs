/*
 * Product kinds numbered 1 to 3; the default value 0 names no member.
 */
namespace Cydevel.Core.Api.Cydevel.Data
{
    public enum ProductType
    {
        Product = 1,
        Composite = 2,
        Service = 3,
    }
}
