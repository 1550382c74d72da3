/*
 * Event arguments for a single-choice request: a required tag, the item labels, the chosen index
 * and an optional title. The items array must not be null and must not contain a null, empty or
 * whitespace entry.
 */
using System;
using System.Linq;

namespace Cydevel.Core.Helpers.ViewModel
{
    public sealed class SingleChoiseRequestedArgs : EventArgs
    {
        public SingleChoiseRequestedArgs(string tag, string[] items, int choised, string title = null)
        {
            if (string.IsNullOrWhiteSpace(tag))
            {
                throw new ArgumentNullException(nameof(tag));
            }

            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            if (items.Any(string.IsNullOrWhiteSpace))
            {
                throw new ArgumentException(nameof(items));
            }

            // The valid range is -1 to Length-1: three items allow -1, 0, 1 or 2, and an empty
            // array allows only -1.
            if (choised < -1 || choised > items.Length - 1)
            {
                throw new ArgumentException(nameof(choised));
            }

            Tag = tag;
            Title = title;
            Choised = choised;
            Items = items;
        }

        public string Tag { get; set; }

        public int Choised { get; }

        public string[] Items { get; }

        public Maybe<string> Title { get; }
    }
}
