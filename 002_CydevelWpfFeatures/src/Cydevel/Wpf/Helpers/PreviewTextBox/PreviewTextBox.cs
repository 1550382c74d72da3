/*
 * Extends TextBox with a tunnelling PreviewTextChanged event that reports the text an edit would
 * produce before the edit happens, so handlers can cancel it. It also shows a keyboard in a single
 * AreaGrid and selects all text on click or focus, as KeyboardTextBox does. Typed text, space,
 * paste, cut, delete, backspace, word deletion and, optionally, undo and redo are caught in their
 * preview stage, and each path works out the resulting string and hands it to textChange, which
 * raises the event. When a handler marks that event handled, the original input or command event
 * is marked handled too, so the TextBox never applies the edit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Cydevel.Wpf.Features.Helpers;
using Wosk;

namespace Cydevel.Wpf.Helpers.PreviewTextBox
{
    /// <summary>
    /// Represents a System.Windows.Controls.TextBox control Wosk Keyboard.
    /// <para></para>
    /// Gets or sets a Grid where Keyboard should be placed.
    /// </summary>
    public class PreviewTextBox : System.Windows.Controls.TextBox
    {
        public Grid AreaGrid { get; set; }

        #region WoskKeyboard
        private WoskKeyboard _woskKeyboard = null;
        /// <summary>
        /// Holds the keyboard currently shown in AreaGrid; it is reset to null on close or lost
        /// focus.
        /// </summary>
        private WoskKeyboard _keyboard = null;

        /// <summary>
        /// When false, losing focus keeps the selection and leaves the keyboard shown.
        /// </summary>
        public bool NeedHandleLostFocus = true;

        #endregion

        #region PreviewTextBox TextChanged

        /// <summary>
        /// Identifies the System.Windows.Controls.TextBoxBase.TextBox.PreviewTextChanged
        /// routed event.
        /// </summary>
        public static readonly RoutedEvent PreviewTextChangedEvent = EventManager.RegisterRoutedEvent("PreviewTextChanged", RoutingStrategy.Tunnel, typeof(PreviewTextChangedEventHandler), typeof(PreviewTextBox));

        /// <summary>
        /// Occurs when the content of a System.Windows.Controls.TextBox has been modified.
        /// </summary>
        public event PreviewTextChangedEventHandler PreviewTextChanged
        {
            add { AddHandler(PreviewTextChangedEvent, value); }
            remove { RemoveHandler(PreviewTextChangedEvent, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether support undo on preview text change.
        /// </summary>
        public bool PreviewUndoEnabled { get; set; }

        public PreviewTextBox()
        {
            PreviewMouseDown += (sender, args) =>
            {
                #region KeyboardTextBox needed

                // Without a grid only select-all happens; with one, the keyboard is always built
                // with a true argument.
                if (AreaGrid == null)
                {
                    Application.Current.Dispatcher.RunOnUiThread(() => ((PreviewTextBox)sender).Select(0, ((PreviewTextBox)sender).Text.Length));
                    return;
                }

                if (_keyboard == null)
                {
                    _keyboard = new WoskKeyboard(true);
                    _keyboard.CloseClicked += (o, a) =>
                    {
                        AreaGrid.Children.Remove(_keyboard);
                        AreaGrid.Visibility = Visibility.Collapsed;
                        _keyboard = null;
                    };
                }

                // Re-appends an already shown keyboard so it ends up as the grid's last child and
                // the grid is visible.
                if (AreaGrid.Children.Contains(_keyboard))
                    AreaGrid.Children.Remove(_keyboard);

                if (!AreaGrid.Children.Contains(_keyboard))
                {
                    AreaGrid.Children.Add(_keyboard);
                    AreaGrid.Visibility = Visibility.Visible;
                }

                #endregion
            };

            // Here select-all runs last, after the keyboard is placed, once the 30 ms await has
            // resumed on the UI thread.
            GotFocus += async (sender, args) =>
            {
                await System.Threading.Tasks.Task.Delay(30);
                #region KeyboardTextBox needed

                if (AreaGrid == null)
                {
                    Application.Current.Dispatcher.RunOnUiThread(() => ((PreviewTextBox)sender).Select(0, ((PreviewTextBox)sender).Text.Length));
                    return;
                }

                if (_keyboard == null)
                {
                    _keyboard = new WoskKeyboard(true);
                    _keyboard.CloseClicked += (o, a) =>
                    {
                        AreaGrid.Children.Remove(_keyboard);
                        AreaGrid.Visibility = Visibility.Collapsed;
                        _keyboard = null;
                    };
                }

                if (AreaGrid.Children.Contains(_keyboard))
                    AreaGrid.Children.Remove(_keyboard);

                if (!AreaGrid.Children.Contains(_keyboard))
                {
                    AreaGrid.Children.Add(_keyboard);
                    AreaGrid.Visibility = Visibility.Visible;
                }

                #endregion
                Application.Current.Dispatcher.RunOnUiThread(() => ((PreviewTextBox)sender).Select(0, ((PreviewTextBox)sender).Text.Length));
            };

            LostFocus += (sender, args) =>
            {
                // Select(0, 0) drops the selection that select-all made; the whole handler is
                // skipped when NeedHandleLostFocus is false.
                if (!NeedHandleLostFocus) return;
                ((PreviewTextBox)sender).Select(0, 0);

                #region KeyboardTextBox needed

                if (AreaGrid == null) return;
                if (_keyboard != null)
                {
                    if (AreaGrid.Children.Contains(_keyboard))
                        AreaGrid.Children.Remove(_keyboard);
                    AreaGrid.Visibility = Visibility.Collapsed;

                    _keyboard = null;
                }

                #endregion

            };

            // Mouse capture and keyboard focus also select all text, so a click into the box
            // leaves the whole text selected.
            GotMouseCapture += (sender, args) => ((PreviewTextBox)sender).Select(0, ((PreviewTextBox)sender).Text.Length);
            GotKeyboardFocus += (sender, args) =>
            {
                ((PreviewTextBox)sender).Select(0, ((PreviewTextBox)sender).Text.Length);
            };
        }

        /// <summary>
        /// Raises the System.Windows.ContentElement.Initialized event. This method is
        /// invoked whenever System.Windows.ContentElement.IsInitialized is set to true
        /// internally.
        /// </summary>
        /// <param name="e">The System.Windows.RoutedEventArgs that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            // handledEventsToo is true, so commands are previewed even when another handler
            // already marked them handled; marking e handled here stops the command from running.
            AddHandler(CommandManager.PreviewExecutedEvent,
                new ExecutedRoutedEventHandler(previewExecutedEvent), true);

            base.OnInitialized(e);
        }

        /// <summary>
        /// Handles the System.Windows.UIElement.PreviewKeyDown event.
        /// </summary>
        /// <param name="e">The System.Windows.Input.KeyEventArgs that contains the event data.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Space is checked on key down so it takes the same preview path as typed text, and a
            // cancelled edit also cancels the key.
            if (e.Key == Key.Space) textInput(e, " ");

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Handles the System.Windows.UIElement.PreviewTextInput event.
        /// </summary>
        /// <param name="e">The System.Windows.Input.TextCompositionEventArgs that contains the event data.</param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Every text composition is previewed, and if a handler cancels, e.Handled stops the
            // TextBox from inserting it.
            textInput(e, e.Text);

            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Raises the System.Windows.Controls.TextBoxBase.TextBox.PreviewTextChanged event.
        /// </summary>
        /// <param name="e">A System.Windows.Controls.TextBoxBase.TextBox.PreviewTextChangedEventArgs that contains the event data.</param>
        protected virtual void OnPreviewTextChanged(PreviewTextChangedEventArgs e)
        {
            // The args are raised with this box as source, and handlers set Handled to veto the
            // change.
            RaiseEvent(e);
        }

        private void previewExecutedEvent(object sender, ExecutedRoutedEventArgs e)
        {
            // Cut and Delete only preview a deletion when text is selected; with no selection
            // nothing is raised.
            if (e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Delete)
            {
                var selectionStart = SelectionStart;
                var selectionLength = SelectionLength;

                if (selectionLength > 0)
                    textDelete(e, selectionStart, selectionLength);
                return;
            }
            if (e.Command == ApplicationCommands.Paste)
            {
                // The clipboard string replaces the selection or is inserted at the caret, just as
                // typed text is.
                textInput(e, (string)Clipboard.GetDataObject().GetData(typeof(string)));
                return;
            }

            if (PreviewUndoEnabled)
            {
                if (e.Command == ApplicationCommands.Undo)
                {
                    // Undo is applied only to read the text it would give, then reverted by Redo,
                    // so the box is unchanged when the event is raised; if nobody cancels, the
                    // command then runs for real. Nothing happens when there is nothing to undo.
                    if (!Undo()) return;
                    var text = Text;
                    Redo();
                    textChange(e, TextChangedType.Undo, text);
                    return;
                }
                if (e.Command == ApplicationCommands.Redo)
                {
                    // Mirror of the undo case: Redo probes the result and Undo restores the
                    // current text.
                    if (!Redo()) return;
                    var text = Text;
                    Undo();
                    textChange(e, TextChangedType.Redo, text);
                    return;
                }
            }
            if (e.Command == EditingCommands.Backspace)
            {
                var selectionStart = SelectionStart;
                var selectionLength = SelectionLength;

                // With no selection the character before the caret goes, e.g. "abc" with caret 2
                // becomes "ac"; at position 0 with no selection nothing is raised.
                if (selectionLength > 0 || selectionStart > 0)
                {
                    if (selectionLength > 0)
                        textDelete(e, selectionStart, selectionLength);
                    else textDelete(e, selectionStart - 1, 1);
                }
                return;
            }
            if (e.Command == EditingCommands.Delete)
            {
                var selectionStart = SelectionStart;
                var selectionLength = SelectionLength;


                // Forward delete removes the character at the caret, e.g. "abc" with caret 1
                // becomes "ac"; at the end of the text nothing is raised.
                if (selectionLength > 0 || selectionStart < Text.Length)
                {
                    if (selectionLength > 0)
                        textDelete(e, selectionStart, selectionLength);
                    else textDelete(e, selectionStart, 1);
                }
                return;
            }
            if (e.Command == EditingCommands.DeleteNextWord)
            {
                var text = Text;
                var textLength = text.Length;
                var caretIndex = CaretIndex;
                int index;
                // Skips the rest of the current word, then the whitespace after it: for "foo bar"
                // with caret 0 the loops stop at 3 and then 4, so "foo " is removed, leaving
                // "bar".
                for (index = caretIndex; index < textLength; index++)
                    if (char.IsWhiteSpace(text[index])) break;

                for (; index < textLength; index++)
                    if (!char.IsWhiteSpace(text[index])) break;

                if (index > caretIndex)
                    textDelete(e, caretIndex, index - caretIndex);
                return;
            }
            if (e.Command == EditingCommands.DeletePreviousWord)
            {
                var text = Text;
                var textLength = text.Length;
                var caretIndex = CaretIndex;
                int index;

                // Skips whitespace before the caret, then the word before that: for "foo bar" with
                // caret 7 the first loop stops at once and the second at 4, so "bar" is removed,
                // leaving "foo ".
                for (index = caretIndex; index > 0; index--)
                    if (!char.IsWhiteSpace(text[index - 1])) break;

                for (; index > 0; index--)
                    if (char.IsWhiteSpace(text[index - 1])) break;

                if (caretIndex > index)
                    textDelete(e, index, caretIndex - index);
                return;
            }
        }
        private void textInput(RoutedEventArgs e, string text)
        {
            // With nothing selected, SelectionStart is the caret position, so the text is inserted
            // at the caret.
            var selectionStart = SelectionStart;
            var selectionLength = SelectionLength;

            if (selectionLength > 0)
                textReplace(e, selectionStart, selectionLength, text);
            else textInsert(e, selectionStart, text);
        }
        private void textDelete(RoutedEventArgs e, int startIndex, int count)
        {
            textChange(e, TextChangedType.Delete, Text.Remove(startIndex, count));
        }
        private void textInsert(RoutedEventArgs e, int startIndex, string text)
        {
            textChange(e, TextChangedType.Insert, Text.Insert(startIndex, text));
        }
        private void textReplace(RoutedEventArgs e, int startIndex, int count, string text)
        {
            // Example: "hello" with "ell" selected (start 1, length 3) and input "a" gives "ho"
            // and then "hao".
            textChange(e, TextChangedType.Replace, Text.Remove(startIndex, count).Insert(startIndex, text));
        }
        private void textChange(RoutedEventArgs e, TextChangedType type, string text)
        {
            // An edit that would leave the text as it is raises no event and is never cancelled.
            if (Text == text) return;
            if (textChange(type, text)) e.Handled = true;
        }
        /// <summary>
        /// Builds fresh args on each call, and Handled is true once any handler along the tunnel
        /// route sets it.
        /// </summary>
        private bool textChange(TextChangedType type, string text)
        {
            var e = new PreviewTextChangedEventArgs(PreviewTextChangedEvent, type, text);
            OnPreviewTextChanged(e);
            return e.Handled;
        }

        #endregion




    }
}
