using System;
using System.Collections.Generic;

namespace Cydevel.Core.Helpers.ViewModel
{
    /// <summary>
    /// Asks the view for a selection dialog made of groups: ItemStrings holds each group's items,
    /// SelectedItems the indexes selected at first in each group, Headlines an optional heading
    /// per group. IsCheckList allows several items per group instead of one.
    /// </summary>
    public sealed class MultipleSelectRequestedArgs : EventArgs
    {
        public MultipleSelectRequestedArgs(string tag,
                                           List<List<string>> itemStrings,
                                           List<List<int>> selectedItems,
                                           List<string> headlines,
                                           string title,
                                           bool isCheckList)
        {
            Tag = tag;
            ItemStrings = itemStrings ?? throw new ArgumentNullException(nameof(itemStrings));
            SelectedItems = selectedItems ?? throw new ArgumentNullException(nameof(selectedItems));
            Headlines = headlines;
            Title = title;
            IsCheckList = isCheckList;
        }

        public string Tag { get; }
        public List<List<string>> ItemStrings { get; }
        public List<List<int>> SelectedItems { get; }
        public List<string> Headlines { get; }
        public string Title { get; }
        public bool IsCheckList { get; }
    }
}
