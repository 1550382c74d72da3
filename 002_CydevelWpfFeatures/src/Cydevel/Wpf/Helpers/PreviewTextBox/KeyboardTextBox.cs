/*
 * Extends TextBox so that clicking or focusing it selects all its text and shows a WoskKeyboard
 * inside whichever of two host grids is set, and losing focus takes it away again. The press and
 * focus handlers share one keyboard instance in _keyboard. They create it on demand, wire its
 * close button to tear it down, then re-add it to the grid and make the grid visible. Close and
 * lost focus both detach the keyboard, collapse the grids and reset _keyboard to null, so the next
 * press or focus builds a fresh one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Cydevel.Wpf.Features.Helpers;
using Wosk;

namespace Cydevel.Wpf.Helpers.PreviewTextBox
{
    /// <summary>
    /// Represents a System.Windows.Controls.TextBox control Wosk Keyboard.
    /// <para></para>
    /// Gets or sets a Grid where Keyboard should be placed.
    /// </summary>
    public class KeyboardTextBox : System.Windows.Controls.TextBox
    {
        /// <summary>
        /// Host for the keyboard; when it is null the keyboard goes to AreaGridNumeric, and with
        /// both null no keyboard is shown at all.
        /// </summary>
        public Grid AreaGrid { get; set; }
        public Grid AreaGridNumeric { get; set; }

        #region WoskKeyboard
        /// <summary>
        /// Shared by all three handlers; it is null after close or lost focus, so the next press or
        /// focus builds a new instance.
        /// </summary>
        private WoskKeyboard _keyboard = null;

        public KeyboardTextBox()
        {
            PreviewMouseDown += (sender, args) =>
            {
                // Select-all runs before the grid check, so it happens even when no keyboard grid
                // is configured.
                Application.Current.Dispatcher.RunOnUiThread(() => ((KeyboardTextBox)sender).Select(0, ((KeyboardTextBox)sender).Text.Length));

                #region KeyboardTextBox needed

                if (AreaGrid == null && AreaGridNumeric == null) return;

                if (_keyboard == null)
                {
                    // The argument is true only when AreaGrid is missing, that is when the
                    // keyboard will live in AreaGridNumeric alone.
                    _keyboard = new WoskKeyboard(AreaGrid == null);
                    _keyboard.CloseClicked += (o, a) =>
                    {
                        if (AreaGrid != null)
                        {
                            AreaGrid.Children.Remove(_keyboard);
                            AreaGrid.Visibility = Visibility.Collapsed;
                        }
                        if (AreaGridNumeric != null)
                        {
                            AreaGridNumeric.Children.Remove(_keyboard);
                            AreaGridNumeric.Visibility = Visibility.Collapsed;
                        }
                        _keyboard = null;
                    };
                }


                // After this removal the next check always passes, so an already shown keyboard is
                // appended again as the grid's last child, drawn above its siblings, and the grid
                // is made visible.
                if (AreaGrid != null && AreaGrid.Children.Contains(_keyboard))
                    AreaGrid.Children.Remove(_keyboard);

                if (AreaGrid != null && !AreaGrid.Children.Contains(_keyboard))
                {
                    AreaGrid.Children.Add(_keyboard);
                    AreaGrid.Visibility = Visibility.Visible;
                }


                if (AreaGridNumeric != null && AreaGridNumeric.Children.Contains(_keyboard))
                    AreaGridNumeric.Children.Remove(_keyboard);

                if (AreaGridNumeric != null && !AreaGridNumeric.Children.Contains(_keyboard))
                {
                    AreaGridNumeric.Children.Add(_keyboard);
                    AreaGridNumeric.Visibility = Visibility.Visible;
                }

                #endregion
            };

            // Same show logic as the mouse press, run after a 30 ms await that resumes on the UI
            // thread; if a press already showed the keyboard, it is only re-appended here.
            GotFocus += async (sender, args) =>
            {
                await System.Threading.Tasks.Task.Delay(30);
                Application.Current.Dispatcher.RunOnUiThread(() => ((KeyboardTextBox)sender).Select(0, ((KeyboardTextBox)sender).Text.Length));
                #region KeyboardTextBox needed

                if (AreaGrid == null && AreaGridNumeric == null) return;

                if (_keyboard == null)
                {
                    _keyboard = new WoskKeyboard(AreaGrid == null);
                    _keyboard.CloseClicked += (o, a) =>
                    {
                        if (AreaGrid != null)
                        {
                            AreaGrid.Children.Remove(_keyboard);
                            AreaGrid.Visibility = Visibility.Collapsed;
                        }
                        if (AreaGridNumeric != null)
                        {
                            AreaGridNumeric.Children.Remove(_keyboard);
                            AreaGridNumeric.Visibility = Visibility.Collapsed;
                        }

                        _keyboard = null;
                    };
                }


                if (AreaGrid != null && AreaGrid.Children.Contains(_keyboard))
                    AreaGrid.Children.Remove(_keyboard);

                if (AreaGrid != null && !AreaGrid.Children.Contains(_keyboard))
                {
                    AreaGrid.Children.Add(_keyboard);
                    AreaGrid.Visibility = Visibility.Visible;
                }


                if (AreaGridNumeric != null && AreaGridNumeric.Children.Contains(_keyboard))
                    AreaGridNumeric.Children.Remove(_keyboard);

                if (AreaGridNumeric != null && !AreaGridNumeric.Children.Contains(_keyboard))
                {
                    AreaGridNumeric.Children.Add(_keyboard);
                    AreaGridNumeric.Visibility = Visibility.Visible;
                }

                #endregion
            };

            // Tears the keyboard down even though its close button was never pressed, and
            // collapses each set grid whether or not it held the keyboard.
            LostFocus += (sender, args) =>
            {
                #region KeyboardTextBox needed

                if (AreaGrid == null && AreaGridNumeric == null) return;

                if (_keyboard != null)
                {
                    if (AreaGrid != null && AreaGrid.Children.Contains(_keyboard))
                        AreaGrid.Children.Remove(_keyboard);
                    if (AreaGrid != null)
                        AreaGrid.Visibility = Visibility.Collapsed;

                    if (AreaGridNumeric != null && AreaGridNumeric.Children.Contains(_keyboard))
                        AreaGridNumeric.Children.Remove(_keyboard);
                    if (AreaGridNumeric != null)
                        AreaGridNumeric.Visibility = Visibility.Collapsed;

                    _keyboard = null;
                }

                #endregion

            };

        }
        #endregion




    }
}
