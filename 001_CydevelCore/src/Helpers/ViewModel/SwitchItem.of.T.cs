/*
 * Holds an item, its text and a checked flag without change; SetChecked and SetText return new
 * copies with one field changed and leave the original as it was.
 */
namespace Cydevel.Core.Helpers.ViewModel
{
    public sealed class SwitchItem<T>
    {
        public SwitchItem(T item, string text, bool @checked = default(bool))
        {
            Item = item;
            Text = text;
            Checked = @checked;
        }

        public T Item { get; }

        public string Text { get; }

        public bool Checked { get; }

        public SwitchItem<T> SetChecked(bool @checked)
        {
            return new SwitchItem<T>(Item, Text, @checked);
        }

        public SwitchItem<T> SetText(string text)
        {
            return new SwitchItem<T>(Item, text, Checked);
        }
    }
}
