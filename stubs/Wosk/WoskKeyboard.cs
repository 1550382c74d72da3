// Stand-in for Wosk.WoskKeyboard: an on-screen keyboard that types into the element with keyboard focus.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Wosk
{
    /// <summary>
    /// An on-screen keyboard, with letters (Russian or English, switched by a key) or, when made
    /// numeric, digits only. Its keys never take focus: each one types into
    /// <see cref="Keyboard.FocusedElement"/> as a real key would. The close key raises <see cref="CloseClicked"/>.
    /// </summary>
    public class WoskKeyboard : UserControl
    {
        private static readonly string[][] _russianRows =
        {
            new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "0" },
            new[] { "й", "ц", "у", "к", "е", "н", "г", "ш", "щ", "з", "х", "ъ" },
            new[] { "ф", "ы", "в", "а", "п", "р", "о", "л", "д", "ж", "э" },
            new[] { "я", "ч", "с", "м", "и", "т", "ь", "б", "ю", ".", "," },
        };

        private static readonly string[][] _englishRows =
        {
            new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "0" },
            new[] { "q", "w", "e", "r", "t", "y", "u", "i", "o", "p" },
            new[] { "a", "s", "d", "f", "g", "h", "j", "k", "l", "@" },
            new[] { "z", "x", "c", "v", "b", "n", "m", "-", "_", ".", "," },
        };

        private static readonly string[][] _numericRows =
        {
            new[] { "7", "8", "9" },
            new[] { "4", "5", "6" },
            new[] { "1", "2", "3" },
            new[] { ",", "0", "." },
        };

        private readonly bool _numeric;
        private bool _english;
        private bool _upperCase;

        public WoskKeyboard()
            : this(false)
        {
        }

        /// <param name="numeric">True for the digits-only keyboard.</param>
        public WoskKeyboard(bool numeric)
        {
            _numeric = numeric;
            Focusable = false;
            Background = new SolidColorBrush(Color.FromRgb(0xEE, 0xEE, 0xEE));
            BuildKeys();
        }

        /// <summary>
        /// Raised when the keyboard's close key is pressed; the owner removes the keyboard.
        /// </summary>
        public event EventHandler CloseClicked;

        private void BuildKeys()
        {
            var rows = new StackPanel { Orientation = Orientation.Vertical, Margin = new Thickness(4) };
            foreach (var row in _numeric ? _numericRows : _english ? _englishRows : _russianRows)
            {
                var panel = new UniformGrid { Rows = 1 };
                foreach (var key in row)
                {
                    var text = _upperCase ? key.ToUpperInvariant() : key;
                    panel.Children.Add(CreateKey(text, () => TypeText(text)));
                }

                rows.Children.Add(panel);
            }

            var bottom = new UniformGrid { Rows = 1 };
            if (!_numeric)
            {
                bottom.Children.Add(CreateKey("\u21E7", () => { _upperCase = !_upperCase; BuildKeys(); }));
                bottom.Children.Add(CreateKey(_english ? "RU" : "EN", () => { _english = !_english; BuildKeys(); }));
                bottom.Children.Add(CreateKey("\u2423", () => TypeText(" ")));
            }

            bottom.Children.Add(CreateKey("\u232B", () => PressKey(Key.Back)));
            bottom.Children.Add(CreateKey("\u21B5", () => PressKey(Key.Enter)));
            bottom.Children.Add(CreateKey("\u2715", () => CloseClicked?.Invoke(this, EventArgs.Empty)));
            rows.Children.Add(bottom);

            Content = rows;
        }

        private static Button CreateKey(string text, Action pressed)
        {
            var button = new Button
            {
                Content = text,
                Focusable = false,
                IsTabStop = false,
                MinHeight = 40,
                Margin = new Thickness(2),
                FontSize = 18,
            };
            button.Click += (sender, args) => pressed();
            return button;
        }

        private static void TypeText(string text)
        {
            var target = Keyboard.FocusedElement;
            if (target == null)
            {
                return;
            }

            TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, target, text));
        }

        private static void PressKey(Key key)
        {
            if (!(Keyboard.FocusedElement is Visual target) || !(target is IInputElement element))
            {
                return;
            }

            var source = PresentationSource.FromVisual(target);
            if (source == null)
            {
                return;
            }

            var preview = new KeyEventArgs(Keyboard.PrimaryDevice, source, 0, key) { RoutedEvent = Keyboard.PreviewKeyDownEvent };
            element.RaiseEvent(preview);
            if (!preview.Handled)
            {
                element.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, source, 0, key) { RoutedEvent = Keyboard.KeyDownEvent });
            }
        }
    }
}
