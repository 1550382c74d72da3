/*
 * A factory that infers T from the item, so callers need not name the type.
 */
namespace Cydevel.Core.Helpers.ViewModel
{
    public sealed class SwitchItem
    {
        public static SwitchItem<T> Create<T>(T item, string text, bool @checked = default(bool))
        {
            return new SwitchItem<T>(item, text, @checked);
        }
    }
}
