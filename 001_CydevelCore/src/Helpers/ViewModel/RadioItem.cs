/*
 * Pairs a value with its display title; a null, empty or whitespace title is rejected with
 * ArgumentNullException, while the value itself is not checked.
 */
using Cydevel.Core.Resources.Strings;
using System;

namespace Cydevel.Core.Helpers.ViewModel
{
    public class RadioItem<T>
    {
        public string ItemTitle { get; }

        public T Item { get; }

        public RadioItem(string itemTitle, T item)
        {
            if (string.IsNullOrWhiteSpace(itemTitle))
            {
                throw new ArgumentNullException();
            }

            ItemTitle = itemTitle;
            Item = item;
        }
    }
}
