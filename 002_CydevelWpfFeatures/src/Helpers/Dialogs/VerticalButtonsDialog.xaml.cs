/*
 * Builds a vertical column of flat buttons, one per string in the array. A click raises
 * VerticalButtonsDialogResulted with that button's index among the panel's children. An optional
 * red cancel button is appended last and raises CloseButtonClicked instead. Click-away closing is
 * passed straight through to the hosted dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Wpf.Features.Helpers.Dialogs
{
    public partial class VerticalButtonsDialog
    {
        /// <summary>
        /// The index equals the position in the arguments array only while the panel holds no
        /// children ahead of the generated buttons.
        /// </summary>
        public event Action<int> VerticalButtonsDialogResulted;
        public event Action CloseButtonClicked;

        private readonly string[] _arguments;
        private readonly string _title;

        public VerticalButtonsDialog(string[] arguments, string title = null, bool showCloseButton = false)
        {
            InitializeComponent();

            _arguments = arguments;
            _title = title;

            DataContext = _arguments;

            // Must be set before SetupViews, which reads it; being private, only the constructor
            // sets it.
            ShowCloseButton = showCloseButton;
            SetupViews();
        }

        public bool CloseOnClickAway
        {
            get => Dialog.CloseOnClickAway;
            set => Dialog.CloseOnClickAway = value;
        }

        private bool ShowCloseButton { get; set; }

        private void SetupViews()
        {
            // A null or whitespace title leaves the title element as the markup defines it.
            if (!string.IsNullOrWhiteSpace(_title))
            {
                Title.Text = _title;
            }

            // The array must not be null; an empty array adds no choice buttons.
            foreach (var argument in _arguments)
            {
                // FindResource throws if the named style cannot be resolved from this dialog.
                var button = new Button
                                 {
                                     Content = argument,
                                     Style = (Style) FindResource("MaterialDesignFlatButton"),
                                     Margin = new System.Windows.Thickness(5),
                                     Cursor = System.Windows.Input.Cursors.Hand,
                                     FontSize = 18,
                                     VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                                     Foreground = Brushes.Black,
                                     Height = 40
                                 };

                button.Click += (sender, args) =>
                {
                    // The index is looked up at click time rather than captured, so it reflects
                    // the panel's order when clicked.
                    VerticalButtonsDialogResulted?.Invoke(HostStackPanel.Children.IndexOf((System.Windows.UIElement) sender));
                };

                HostStackPanel.Children.Add(button);
            }

            if (ShowCloseButton)
            {
                var button = new Button
                                 {
                                     Content = CommonResources.common_cancel,
                                     Style = (Style)FindResource("MaterialDesignFlatButton"),
                                     Margin = new System.Windows.Thickness(5),
                                     Cursor = System.Windows.Input.Cursors.Hand,
                                     FontSize = 18,
                                     VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                                     Foreground = Brushes.Red,
                                     Height = 40
                                 };

                button.Click += (sender, args) =>
                {
                    CloseButtonClicked?.Invoke();
                };

                HostStackPanel.Children.Add(button);

            }
        }
    }
}
