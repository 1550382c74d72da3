/*
 * Debounces the search box: each text change restarts a DispatcherTimer, so SearchCalled is raised
 * once, Delay after the last keystroke, while Enter or the icon raise it at once. Every path goes
 * through RaiseSearchCalled, which stops the timer first. SetQuery sets a flag that the
 * TextChanged handler checks, so text put in by code starts no timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Cydevel.Core.Helpers;
using Cydevel.Wpf.Helpers.PreviewTextBox;

namespace Cydevel.Wpf.Helpers
{
    /// <summary>
    /// The toolbar's search box: <see cref="SearchCalled"/> is raised once typing has paused for
    /// <see cref="Delay"/>, or at once when Enter is pressed or the icon clicked.
    /// </summary>
    public class DelayedSearchView : UserControl, ISearcher
    {
        /// <summary>
        /// 500 ms of quiet typing before an automatic search.
        /// </summary>
        public static readonly TimeSpan Delay = TimeSpan.FromMilliseconds(500);

        private readonly DispatcherTimer _timer;
        private bool _settingQuery;

        public event EventHandler<SearchArgs> SearchCalled;

        public DelayedSearchView()
        {
            _timer = new DispatcherTimer { Interval = Delay };
            _timer.Tick += (sender, args) => RaiseSearchCalled();

            SearchTextBox = new KeyboardTextBox
            {
                MinWidth = 160,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            SearchTextBox.TextChanged += (sender, args) =>
            {
                // True only while SetQuery assigns the text.
                if (_settingQuery)
                {
                    return;
                }

                // Stop then Start restarts the interval: keystrokes at 0, 300 and 600 ms give one
                // search at about 1100 ms.
                _timer.Stop();
                _timer.Start();
            };
            SearchTextBox.KeyDown += (sender, args) =>
            {
                if (args.Key == System.Windows.Input.Key.Enter)
                {
                    RaiseSearchCalled();
                }
            };

            SearchIcon = new Button
            {
                // The search glyph of the Windows icon font.
                Content = "\uE721",
                FontFamily = new System.Windows.Media.FontFamily("Segoe MDL2 Assets"),
                Style = (Style)TryFindResource("MaterialDesignToolForegroundButton")
            };
            SearchIcon.Click += (sender, args) => RaiseSearchCalled();

            var panel = new DockPanel();
            DockPanel.SetDock(SearchIcon, Dock.Right);
            panel.Children.Add(SearchIcon);
            panel.Children.Add(SearchTextBox);
            Content = panel;
        }

        public TextBox SearchTextBox { get; }

        public Button SearchIcon { get; }

        public string Query => SearchTextBox.Text;

        /// <summary>
        /// Shows <paramref name="query"/> without raising <see cref="SearchCalled"/>.
        /// </summary>
        public void SetQuery(string query)
        {
            _settingQuery = true;
            // The finally resets the flag even if assigning the text throws; otherwise later
            // typing would never start a search.
            try
            {
                SearchTextBox.Text = query ?? string.Empty;
            }
            finally
            {
                _settingQuery = false;
            }
        }

        private void RaiseSearchCalled()
        {
            // A DispatcherTimer keeps ticking until stopped, so this makes a tick search once; it
            // also cancels a pending tick when Enter or the icon searches first, so the search is
            // not raised twice.
            _timer.Stop();
            SearchCalled?.Invoke(this, new SearchArgs(Query));
        }
    }
}
