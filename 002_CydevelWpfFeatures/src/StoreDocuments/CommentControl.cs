/*
 * A comment-editing control that shows the given text and labels its parts from shared resources.
 * It reports the outcome through two events: OnOkRequested carries the current text and fires on
 * the OK button or the Return key, and OnCloseRequested carries nothing and fires on Cancel. A
 * toggle button shows or hides an on-screen keyboard, switching the container between 300x110 and
 * 780x360 and putting focus back in the text box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cydevel.Core.Resources.Strings;
using Key = System.Windows.Input.Key;

namespace Cydevel.Wpf.Features.StoreDocuments
{
	public partial class CommentControl : UserControl
	{
		/// <summary>
		/// Built only when the keyboard is shown and set back to null on every hide, so each show
		/// creates a fresh instance with its own CloseClicked handler.
		/// </summary>
		private Wosk.WoskKeyboard _keyboard;

		public event EventHandler OnCloseRequested;
		public event EventHandler<string> OnOkRequested;

		public CommentControl(string comment)
		{
			this.InitializeComponent();

			this.CommentTitle.Text = CommonResources.document_comment;
			this.ConfirmButton.Content = CommonResources.common_ok;
			this.CancelButton.Content = CommonResources.common_cancel;

			this.Comment.Text = comment;
		}

		private void CancelButtonClicked(object sender, RoutedEventArgs e) 
			=> OnCloseRequested?.Invoke(this, EventArgs.Empty);

		private void ConfirmButtonClicked(object sender, RoutedEventArgs e) 
			=> OnOkRequested?.Invoke(this, this.Comment.Text);

		private void OnKeyDownHandler(object sender, KeyEventArgs e)
		{
			// Only Return confirms and every other key reaches the text box as usual; the event is
			// not marked handled.
			if (e.Key != Key.Return) return;
			OnOkRequested?.Invoke(this, this.Comment.Text);
		}

		private void KeyboardButtonOnClick(object sender, RoutedEventArgs e)
		{
			if (this.KeyboardGrid.Visibility == Visibility.Visible)
			{
				this.KeyboardGrid.Children.Remove(this._keyboard);
				this.KeyboardGrid.Visibility = Visibility.Collapsed;

				this.ContainerGrid.Width = 300;
				this.ContainerGrid.Height = 110;

				_keyboard = null;

				this.Comment.Focus();
			}
			else
			{
				this.ContainerGrid.Width = 780;
				this.ContainerGrid.Height = 360;

				this.KeyboardGrid.Visibility = Visibility.Visible;

				if (this._keyboard == null)
				{
					this._keyboard = new Wosk.WoskKeyboard(false);

					// Closing from the keyboard itself does the same steps as the hide branch
					// above, so both ways of hiding leave the same sizes, a null field and focus
					// in the text box.
					this._keyboard.CloseClicked += (o, a) => {
						this.KeyboardGrid.Children.Remove(this._keyboard);
						this.KeyboardGrid.Visibility = Visibility.Collapsed;

						this.ContainerGrid.Width = 300;
						this.ContainerGrid.Height = 110;

						_keyboard = null;

						this.Comment.Focus();
					};
				}

				if (this.KeyboardGrid.Children.Contains(this._keyboard))
				{
					this.KeyboardGrid.Children.Remove(this._keyboard);
					this.Comment.Focus();
				}

				if (this.KeyboardGrid.Children.Contains(this._keyboard) == false)
				{
					this.KeyboardGrid.Children.Add(this._keyboard);
					this.KeyboardGrid.Visibility = Visibility.Visible;
					this.Comment.Focus();
				}
			}
		}
	}
}
