/*
 * Builds a dialog of radio-button or checkbox groups from nested item strings, and reports which
 * item indexes are checked in each group through an event. The constructor checks its inputs, then
 * adds to HostStackPanel an optional bold headline and a vertical panel of toggles for each group.
 * Each toggle's Checked and Unchecked handlers keep `_selectedItems` current. The two button
 * handlers send that same list, with the pressed button, to RadioConfirmDialogResulted. The file
 * also holds a small result-args class that carries a dialog, an array of chosen strings and a
 * tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Cydevel.Core.Helpers.ViewModel;

namespace Cydevel.Wpf.Features.Helpers.Dialogs
{
    public class MultiSelectDialogResultedArgs
    {
        public MultiSelectDialog Dialog { get; set; }
        public string[] Which { get; set; }
        public string Tag { get; set; }

        public MultiSelectDialogResultedArgs(MultiSelectDialog dialog, string[] which, string tag)
        {
            Dialog = dialog;
            Which = which;
            Tag = tag;
        }
    }

    /// <summary>
    /// Interaction logic for RadioConfirmDialog.xaml
    /// </summary>
    public partial class RadioConfirmDialog
    {
        public event Action<RadioConfirmDialogResultedArgs>? RadioConfirmDialogResulted;

        private bool _isCheckList;
        /// <summary>
        /// One inner list per group, holding the indexes of that group's checked toggles. It is the
        /// very list object passed in through reqArgs.SelectedItems, so the caller's list is
        /// changed in place as the user clicks.
        /// </summary>
        private readonly List<List<int>> _selectedItems;

        public RadioConfirmDialog(MultipleSelectRequestedArgs reqArgs, string positiveButtonText, string negativeButtonText = "")
        {
            InitializeComponent();
            // An empty list or a null group is rejected with ArgumentNullException, the same as a
            // null list.
            if (reqArgs.ItemStrings == null || !reqArgs.ItemStrings.Any() || reqArgs.ItemStrings.Any(x => x == null))
            {
                throw new ArgumentNullException(nameof(reqArgs.ItemStrings));
            }

            // This must hold at least one inner list per ItemStrings group, because
            // `_selectedItems[h]` is read below for every group.
            if (reqArgs.SelectedItems == null || !reqArgs.SelectedItems.Any() || reqArgs.SelectedItems.Any(x => x == null))
            {
                throw new ArgumentNullException(nameof(reqArgs.SelectedItems));
            }

            _selectedItems = reqArgs.SelectedItems;
            _isCheckList = reqArgs.IsCheckList;

            Title.Text = reqArgs.Title;
            YesButton.Content = positiveButtonText;
            NoButton.Content = negativeButtonText;

            for (var h = 0; h < reqArgs.ItemStrings.Count; h++)
            {
                // When Headlines is given, it is read at index h, so it needs an entry for every
                // group.
                if (reqArgs.Headlines != null)
                {
                    var headline = new TextBlock
                    {
                        FontSize = 18,
                        FontWeight = FontWeights.Bold,
                        Text = reqArgs.Headlines[h],
                        VerticalAlignment = VerticalAlignment.Center,
                        FontFamily = new FontFamily("./Resources/Fonts/roboto_medium.ttf#Roboto Lt"),
                    };

                    HostStackPanel.Children.Add(headline);
                }

                var radioStackPanel = new StackPanel
                {
                    Orientation = Orientation.Vertical,
                    Margin = new Thickness(5, 0, 5, 7)
                };

                // HostStackPanel ends up holding headline TextBlocks and group StackPanels in
                // turn. The handlers count only the StackPanels to find a group, so headlines do
                // not shift the index. For example, with children [T0, P0, T1, P1], P1 sits at
                // child index 3 but is group 1.
                HostStackPanel.Children.Add(radioStackPanel);

                var items = reqArgs.ItemStrings[h];
                for (var i = 0; i < items.Count; i++)
                {
                    var title = items[i];
                    // RadioButtons that share a parent panel and have no GroupName form one
                    // exclusive group in WPF. Checking one raises Unchecked on the previous one,
                    // so a radio group keeps a single index. Checkboxes can add several.
                    ToggleButton toggle = !reqArgs.IsCheckList ? new RadioButton() : new CheckBox();
                    toggle.Content = title;
                    toggle.Margin = new Thickness(5);
                    toggle.Cursor = System.Windows.Input.Cursors.Hand;
                    toggle.FontSize = 18;
                    toggle.VerticalContentAlignment = VerticalAlignment.Center;
                    // IsChecked is set before the handlers are attached, so the initial selection
                    // raises no Checked event and is not added to the list a second time.
                    toggle.IsChecked = _selectedItems[h].Contains(i);
                    toggle.Checked += (sender, args) =>
                    {
                        var panel = (StackPanel)((ToggleButton)sender).Parent;
                        var ind = HostStackPanel.Children.OfType<StackPanel>().ToList().IndexOf(panel);
                        // The panel holds only toggles, so a toggle's child index equals its item
                        // index i.
                        _selectedItems[ind].Add(panel.Children.IndexOf((UIElement)sender));
                    };
                    toggle.Unchecked += (sender, args) =>
                    {
                        var panel = (StackPanel)((ToggleButton)sender).Parent;
                        var ind = HostStackPanel.Children.OfType<StackPanel>().ToList().IndexOf(panel);
                        _selectedItems[ind].Remove(panel.Children.IndexOf((UIElement)sender));
                    };
                    radioStackPanel.Children.Add(toggle);
                }
            }
        }

        private void PositiveButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Both buttons pass the same live list; the caller can tell them apart only through
            // Button.
            RadioConfirmDialogResulted?.Invoke(new RadioConfirmDialogResultedArgs(_selectedItems, DialogButton.Positive));
        }

        private void NegativeButtonOnClick(object sender, RoutedEventArgs e)
        {
            RadioConfirmDialogResulted?.Invoke(new RadioConfirmDialogResultedArgs(_selectedItems, DialogButton.Negative));
        }
    }

    /// <summary>
    /// SelectedItems is the dialog's own list, not a snapshot, so later toggling would still change
    /// it.
    /// </summary>
    public class RadioConfirmDialogResultedArgs
    {
        public List<List<int>>? SelectedItems { get; set; }
        public DialogButton Button { get; set; }

        public RadioConfirmDialogResultedArgs(List<List<int>> selectedItems, DialogButton button)
        {
            Button = button;
            SelectedItems = selectedItems;
        }
    }
}
