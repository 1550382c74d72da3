using System;
using System.Collections.Generic;

namespace Cydevel.Wpf.Features.Helpers.Dialogs
{
    /// <summary>
    /// What a <see cref="MultiSelectDialog"/> shows: groups of items (each with an optional title)
    /// and the items ticked at the start.
    /// </summary>
    public sealed class MultiChoiseRequestedArgs : EventArgs
    {
        /// <summary>
        /// One group of <paramref name="items"/>, titled <paramref name="title"/> (none when null).
        /// </summary>
        public MultiChoiseRequestedArgs(string tag, string[] items, string[] choised, string title)
        {
            Tag = tag ?? throw new ArgumentNullException(nameof(tag));
            Items = new List<Tuple<string, string[]>>
            {
                Tuple.Create(title, items ?? throw new ArgumentNullException(nameof(items)))
            };
            Choised = choised ?? new string[0];
        }

        public string Tag { get; }

        public List<Tuple<string, string[]>> Items { get; }

        public string[] Choised { get; }
    }
}
