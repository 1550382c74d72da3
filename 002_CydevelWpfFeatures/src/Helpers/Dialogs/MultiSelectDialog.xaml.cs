/*
 * Builds a checkbox list from grouped strings in the request arguments, with a label above each
 * titled group and pre-checked boxes for items already chosen. Pressing OK gathers the text of
 * every checked box in panel order and raises the result event with the request tag. Pressing
 * close raises a separate event that carries no selection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Wpf.Features.Helpers.Dialogs
{
    /// <summary>
    /// Interaction logic for MultiSelectDialog.xaml
    /// </summary>
    public partial class MultiSelectDialog : UserControl
    {
        public MultiSelectDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Only the argument constructor sets this; the parameterless one leaves it null.
        /// </summary>
        private MultiChoiseRequestedArgs Arguments { get; }

        public string DialogTag => this.Arguments.Tag;

        public event System.Action<MultiSelectDialogResultedArgs> MultiChoiseDialogResulted;
        public event System.Action DialogClosed;

        public MultiSelectDialog(MultiChoiseRequestedArgs args)
        {
            this.Arguments = args;
            // Assigned before InitializeComponent so bindings in the XAML resolve against the
            // arguments.
            DataContext = this.Arguments;
            this.InitializeComponent();
            // Must follow InitializeComponent, because HostStackPanel and the looked-up resources
            // come from the XAML.
            this.SetupViews();
            this.CloseDialogButton.Content = FromAndroidResources.sale_close_button;
            this.OkDialogButton.Content = CommonResources.common_ok;
        }

        private void SetupViews()
        {
            foreach (var group in Arguments.Items)
            {
                // Groups with a blank title get no label, so their boxes follow the previous group
                // directly.
                if (!string.IsNullOrWhiteSpace(group.Item1))
                    this.HostStackPanel.Children.Add(new Label
                        {
                            FontSize = 14,
                            Content = group.Item1,
                            Foreground = (SolidColorBrush) this.FindResource("PrimaryHueMidBrush")
                        }
                    );
                foreach (var item in group.Item2)
                {
                    var checkBox = new CheckBox
                    {
                        Content = item,
                        Style = (Style) this.FindResource("MaterialDesignCheckBox"),
                        Margin = new Thickness(7),
                        Cursor = Cursors.Hand,
                        FontSize = 20,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        IsChecked = this.Arguments.Choised.Contains(item)
                    };
                    this.HostStackPanel.Children.Add(checkBox);
                }
            }
        }

        private void CloseDialogButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Carries no selection, and the dialog does not remove itself.
            this.DialogClosed?.Invoke();
        }

        private void OkDialogButton_OnClick(object sender, RoutedEventArgs e)
        {
            var selectedItems = new List<string>();

            for (var index = 0; index < this.HostStackPanel.Children.Count; index++)
            {
                // The type test skips group labels; a null IsChecked counts as unchecked.
                if (this.HostStackPanel.Children[index] is CheckBox && ((CheckBox)this.HostStackPanel.Children[index]).IsChecked.GetValueOrDefault())
                {
                    // Content holds the item string, so groups ("A",[x,y]) and ("",[z]) with y and
                    // z checked yield [y,z].
                    selectedItems.Add((string)((CheckBox) this.HostStackPanel.Children[index]).Content);
                }
            }

            this.MultiChoiseDialogResulted?.Invoke(new MultiSelectDialogResultedArgs(this, selectedItems.ToArray(), this.Arguments.Tag));
        }
    }
}
