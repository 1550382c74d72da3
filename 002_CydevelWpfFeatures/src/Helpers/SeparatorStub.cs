/*
 * Declares an empty internal class with no members or behaviour.
 */
namespace Cydevel.Wpf.Features.Helpers
{
    internal class SeparatorStub
    {
    }
}
