/*
 * Builds a single-choice list of radio buttons from SingleChoiseRequestedArgs and reports the
 * picked index with the request's tag to an optional IOnRadioDialogResultListener and to the
 * SingleChoiseDialogResulted event. The buttons are created once in the constructor, and the close
 * button removes the dialog from its parent panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Wpf.Features.Helpers.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для RadioDialog.xaml
    /// </summary>
    public partial class RadioDialog
    {
        private SingleChoiseRequestedArgs Arguments { get; }
        private readonly IOnRadioDialogResultListener _radioDialogListener;

        public string DialogTag => Arguments.Tag;

        public event Action<SingleChoiseDialogResultedArgs> SingleChoiseDialogResulted;

        public interface IOnRadioDialogResultListener
        {
            void OnRadioDialogResult(RadioDialog dialog, int which, string tag);
        }


        public RadioDialog()
        {
            InitializeComponent();
        }

        public RadioDialog(SingleChoiseRequestedArgs args, IOnRadioDialogResultListener listener)
        {
            Arguments = args;
            _radioDialogListener = listener;
            // SetupViews must run after InitializeComponent, which creates HostStackPanel.
            DataContext = Arguments;
            InitializeComponent();
            SetupViews();
            CloseDialogButton.Content = FromAndroidResources.sale_close_button;
        }

        private void SetupViews()
        {
            foreach (var item in Arguments.Items)
            {
                var rb = new RadioButton
                {
                    Content = item,
                    Style = (Style) FindResource("MaterialDesignRadioButton"),
                    Margin = new Thickness(5),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    FontSize = 18,
                    VerticalContentAlignment =  VerticalAlignment.Center
                };

                // The index comes from the button's position in HostStackPanel, so it matches the
                // item order only while the panel holds just these buttons. Buttons sharing a
                // parent with no GroupName are mutually exclusive, so checking one unchecks the
                // others.
                rb.Checked += (sender, args) =>
                {
                    _radioDialogListener?.OnRadioDialogResult(
                        this,
                        HostStackPanel.Children.IndexOf((UIElement) sender),
                        Arguments.Tag
                    );

                    SingleChoiseDialogResulted?.Invoke(
                        new SingleChoiseDialogResultedArgs(
                            this,
                            HostStackPanel.Children.IndexOf((UIElement) sender),
                            Arguments.Tag)
                    );
                };

                HostStackPanel.Children.Add(rb);
            }

            // Preselecting sets IsChecked, which raises Checked and so calls the listener during
            // construction, before any event subscriber can attach. An index of Items.Count or
            // more throws.
            if (Arguments.Choised >= 0)
            {
                ((RadioButton) HostStackPanel.Children[Arguments.Choised]).IsChecked = true;
            }
        }                

        /// <summary>
        /// If the parent is not a Panel, nothing is removed.
        /// </summary>
        private void CloseDialogButtonOnClick(object sender, RoutedEventArgs e)
        {
            (Parent as Panel)?.Children.Remove(this);
        }
    }
}
