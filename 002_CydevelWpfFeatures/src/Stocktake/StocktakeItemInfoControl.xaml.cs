/*
 * Shows one stocktake item so its amount can be edited or a new amount entered, driving a view
 * model resolved from the account context. Each constructor fixes the mode and calls the view
 * model's Init. OnLoaded shrinks the layout on short screens, finds the host NavigationWindow,
 * wires the amount filter and view-model bindings, then calls StartCommand. OnUnloaded disposes
 * those bindings and calls StopCommand. Typed amounts flow back into the view model's Amount,
 * confirm and composite-item screens are layered in and removed on answer, and StocktakeItemClosed
 * fires once the view model reports IsClosed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Sale;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Helpers.PreviewTextBox;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Stocktake;

namespace Cydevel.Wpf.Features.Stocktake
{
	public partial class StocktakeItemInfoControl
	{
		/// <summary>
		/// A non-nullable amount makes overload resolution pick the Edit-mode constructor.
		/// </summary>
		public static StocktakeItemInfoControl CreateForEditing( AccountContext accountContext,  Guid itemServerId,  decimal amount) =>
			new StocktakeItemInfoControl( accountContext,  itemServerId,  amount);

		/// <summary>
		/// A decimal? amount, which may be null, selects the Add-mode constructor instead.
		/// </summary>
		public static StocktakeItemInfoControl CreateForAdding( AccountContext accountContext,  Guid itemServerId,  decimal? amount) =>
			new StocktakeItemInfoControl( accountContext,  itemServerId,  amount);

		/// <summary>
		/// Invoked with a null check, so raising it with no subscribers does nothing.
		/// </summary>
		public Action StocktakeItemClosed;

		private readonly StocktakeItemInfoViewModel _viewModel;
		private readonly StocktakeItemInfoViewModel.Mode _mode;
		private NavigationWindow _navigationWindow;
		private CompositeItemsControl _compositeItemsControl;
		private AccountContext _accountContext;
		

		/// <summary>
		/// DataContext is the control itself, not the view model, so view-model values reach the
		/// controls through the handlers registered in BindViewModel.
		/// </summary>
		private StocktakeItemInfoControl( AccountContext accountContext,  Guid itemServerId,  decimal amount)
		{
			_accountContext = accountContext;
			_viewModel = accountContext.Resolver.Resolve<StocktakeItemInfoViewModel>();
			_mode = StocktakeItemInfoViewModel.Mode.Edit;

			// Must run before Snackbar and the other named elements are touched, since they are
			// created here.
			InitializeComponent();
			// Each toast from ShowMessageRequested stays up for 1500 ms.
			Snackbar.MessageQueue = new MaterialDesignThemes.Wpf.SnackbarMessageQueue(TimeSpan.FromMilliseconds(1500));

			Loaded += OnLoaded;
			Unloaded += OnUnloaded;

			DataContext = this;
			// Init runs at construction, before OnLoaded attaches the bindings and calls
			// StartCommand.
			_viewModel.Init(_mode,  itemServerId,  amount);
		}

		private StocktakeItemInfoControl( AccountContext accountContext,  Guid itemServerId,  decimal? amount)
		{
			_accountContext = accountContext;
			_viewModel = accountContext.Resolver.Resolve<StocktakeItemInfoViewModel>();
			_mode = StocktakeItemInfoViewModel.Mode.Add;

			InitializeComponent();
			Snackbar.MessageQueue = new MaterialDesignThemes.Wpf.SnackbarMessageQueue(TimeSpan.FromMilliseconds(1500));
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;

			DataContext = this;
			_viewModel.Init(_mode,  itemServerId,  amount);
		}

		/// <summary>
		/// Holds every subscription made in BindViewModel; it is disposed in OnUnloaded.
		/// </summary>
		private readonly Cydevel.Core.Helpers.Mvvm.Disposable _binds = new Cydevel.Core.Helpers.Mvvm.Disposable();
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// A work area of 768 device-independent units or less gets fixed sizes: host 550 high,
			// keyboard 240 by 240.
			if (SystemParameters.WorkArea.Height <= 768)
			{
				HostGrid.Height = 550;
				KeyboardGrid.Height = 240;
				KeyboardGrid.Width = 240;
			}

			// The cast throws InvalidCastException if the hosting window is another type; its
			// HostGrid is used for the composite-items screen.
			_navigationWindow = (NavigationWindow)Window.GetWindow(this);
			ProductAmount.PreviewTextChanged += OnAmountTextChanged;
			
			// Binding comes before StartCommand, so anything the started view model raises finds
			// its handlers attached.
			BindViewModel();

			_viewModel.StartCommand();
		}

		private void OnUnloaded(object sender, RoutedEventArgs e) 
		{
			_binds.Dispose();
			_viewModel.StopCommand();
		}

		private async void ViewModelAmountFocusRequested(object obj)
		{
			// async void returns at the await, so the binding callback is not held for the 300 ms
			// before focus moves.
			await Task.Delay(300);
			ProductAmount.Focus();
		}

		/// <summary>
		/// The dialog is overlaid on CentralGrid; when answered, any button other than Positive is
		/// sent as Negative, together with request.Tag, and the dialog removes itself.
		/// </summary>
		private void ViewModelOnConfirmDialogRequest(Cydevel.Core.Helpers.ViewModel.ConfirmDialogRequestedArgs request)
		{
            var dialog = new ConfirmDialog(request, null);
			dialog.ConfirmDialogResulted += e =>
            {
                _viewModel.ConfirmDialogResult(request.Tag, e.Button == DialogButton.Positive
                    ? Cydevel.Core.Helpers.ViewModel.ConfirmDialogButton.Positive
                    : Cydevel.Core.Helpers.ViewModel.ConfirmDialogButton.Negative);
                CentralGrid.Children.Remove(dialog);
            };

            CentralGrid.Children.Add(dialog);
		}

		private void OnAmountTextChanged( object sender,  PreviewTextChangedEventArgs e)
		{
			// Convert.ToChar needs the culture's currency group separator to be exactly one
			// character.
			var groupSeparator = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator);
			// 160 is the no-break space some cultures use as separator; mapping it to a plain
			// space lets a typed space be caught.
			if (groupSeparator == 160)
			{
				groupSeparator = ' ';
			}
			// Setting Handled to true rejects the input, so text containing the separator never
			// enters the box.
			if (e.Text.Contains(groupSeparator))
			{
				e.Handled = true;
				return;
			}
			// The text must parse as an amount; only then does the view model judge the current
			// text plus the new text.
			e.Handled = !Cydevel.Core.Features.Infrastructure.ValuesConverter.TryParseAmount(e.Text, out _);
			e.Handled = e.Handled ? e.Handled : !_viewModel.ValidateAmountTextField(ProductAmount.Text,  e.Text);
		}

		private void OnRightButtonBlockedChanged( System.ComponentModel.PropertyChangedEventArgs args )
		{
			RightButton.IsEnabled = !_viewModel.RightButtonBlocked;
		}

		private void OnSoftKeyboardOnChanged( System.ComponentModel.PropertyChangedEventArgs args )
		{
			// Only turning the keyboard on assigns the area; turning it off leaves AreaGrid as it
			// was.
			if (_viewModel.SoftKeyboardOn)
			{
				ProductAmount.AreaGrid = KeyboardGrid; 
			}
		}

		private void OnCancelButtonTextChanged( System.ComponentModel.PropertyChangedEventArgs args )
		{
			LeftButton.Content = _viewModel.CancelButtonText;
		}

		private void OnConfirmButtonTextChanged( System.ComponentModel.PropertyChangedEventArgs args )
		{
			RightButton.Content = _viewModel.ConfirmButtonText;
		}

		private void OnAmountLabelChanged( System.ComponentModel.PropertyChangedEventArgs args )
		{
			ProductAmountTitle.Content = _viewModel.AmountLabel;
		}

		private void OnArticleChanged( System.ComponentModel.PropertyChangedEventArgs args )
		{
			ToolBarTitle.Content = _viewModel.Article;
		}

		private void OnScaleIconVisibleChanged( System.ComponentModel.PropertyChangedEventArgs args )
		{
			ScaleIcon1.Visibility = ScaleIcon2.Visibility = _viewModel.ScaleIconVisible ? Visibility.Visible : Visibility.Collapsed;
		}

		private void OnItemNameChanged( System.ComponentModel.PropertyChangedEventArgs args )
		{
			ProductName.Text = _viewModel.ItemName;
		}

		private void OnCompositeMarkerVisibilityChanged( System.ComponentModel.PropertyChangedEventArgs args )
		{
			CompositeMarker.Visibility = _viewModel.CompositeMarkerVisibility ? Visibility.Visible : Visibility.Collapsed;
		}

		private void OnUrlImageChanged( System.ComponentModel.PropertyChangedEventArgs args )
		{
			ProductImage.ImageUrl = _viewModel.UrlImage;
		}

		private void OnBarcodeVisibleChanged( System.ComponentModel.PropertyChangedEventArgs args )
		{
			BarcodeGrid.Visibility = _viewModel.BarcodeVisible ? Visibility.Visible : Visibility.Collapsed;
		}

		private void OnProductBarcodeChanged( System.ComponentModel.PropertyChangedEventArgs args )
		{
			ProductBarcode.Text = _viewModel.ProductBarcode;
		}

		private void OnProductNameChanged( System.ComponentModel.PropertyChangedEventArgs args )
		{
			ProductName.Text = _viewModel.ItemName;
		}

		private void OnIsClosedChanged( System.ComponentModel.PropertyChangedEventArgs args )
		{
			// Fires on every IsClosed notification whose value is true.
			if (_viewModel.IsClosed)
			{
				StocktakeItemClosed?.Invoke();
			}
		}

		private void OnAmountChanged( System.ComponentModel.PropertyChangedEventArgs args )
		{
			ProductAmount.Text = _viewModel.Amount;
		}

		/// <summary>
		/// After notifying the view model, an empty box resets Amount to the formatted count for 1;
		/// otherwise the text is parsed with the current culture, where Decimal.Parse throws
		/// FormatException on text it cannot read.
		/// </summary>
		private void OnAmountTextChangedByUser( System.Windows.Controls.TextChangedEventArgs args )
		{
			_viewModel.AmountChangedByUserCommand();
			if (string.IsNullOrEmpty(ProductAmount.Text))
			{
				_viewModel.Amount =  ValuesConverter.GetFormatCount(1, true);
			}
			else
			{
				var amount = Decimal.Parse(ProductAmount.Text);
				_viewModel.Amount =  ValuesConverter.GetFormatCount(amount, true);
			}
		}

		/// <summary>
		/// Used as the add/remove pair for Observable.FromEventPattern, so the handler attaches on
		/// subscribe and detaches when _binds is disposed.
		/// </summary>
		private void AddAmountTextChangedHandler( System.Windows.Controls.TextChangedEventHandler h )
		{
			ProductAmount.TextChanged += h;
		}
		private void RemoveAmountTextChangedHandler( System.Windows.Controls.TextChangedEventHandler h )
		{
			ProductAmount.TextChanged -= h;
		}

		private void ViewModelOnShowMessageRequested(Cydevel.Core.Helpers.ViewModel.ToastRequestedArgs e)
		{
			// Enqueues on the UI dispatcher so messages raised off the UI thread can still reach
			// the snackbar.
			DispatcherExtensions.RunOnUiThread(Application.Current.Dispatcher, () =>
			{
				Snackbar.MessageQueue.Enqueue(e.Message);
			});
		}

		private void MinusButtonOnClick( object sender,  RoutedEventArgs e )
		{
			_viewModel.DecreaseAmountClickedCommand();
		}

		private void PlusButtonOnClick( object sender,  RoutedEventArgs e )
		{
			_viewModel.IncreaseAmountClickedCommand();
		}

		private void CancelButtonOnClick( object sender,  RoutedEventArgs e )
		{
			_viewModel.CancelButtonClickedCommand();
		}

		private void ConfirmButtonOnClick( object sender,  RoutedEventArgs e )
		{
			_viewModel.ConfirmButtonClickedCommand();
		}

		private void BackButtonOnClick( object sender,  RoutedEventArgs e )
		{
			_viewModel.BackClickedCommand();
		}

		/// <summary>
		/// Any visible earlier composite control is removed and unsubscribed first; in the end
		/// Dialog is closed while the new control sits on the navigation window's HostGrid.
		/// </summary>
		private void ViewModelOnCompositeItemsScreenRequest(List<SaleItemComponent> obj)
		{
			if (_compositeItemsControl != null && _compositeItemsControl.IsVisible)
			{
				_navigationWindow.HostGrid.Children.Remove(_compositeItemsControl);
				_compositeItemsControl.DialogCloseRequested -= CompositeItemsDialogOnDialogCloseRequested;
				Dialog.IsOpen = true;
			}

			Dialog.IsOpen = false;
			_compositeItemsControl = new CompositeItemsControl(_accountContext, obj);

			_navigationWindow.HostGrid.Children.Add(_compositeItemsControl);
			_compositeItemsControl.DialogCloseRequested += CompositeItemsDialogOnDialogCloseRequested;
		}

		private void CompositeItemsDialogOnDialogCloseRequested()
		{
			// Removal and reopening of Dialog run on the UI dispatcher; the close handler stays
			// subscribed to the removed control.
			DispatcherExtensions.RunOnUiThread(Application.Current.Dispatcher, () =>
			{
				_navigationWindow.HostGrid.Children.Remove(_compositeItemsControl);
				Dialog.IsOpen = true;
				
			});
		}

		private void HandleKeyDown( object sender,  System.Windows.Input.KeyEventArgs e )
		{
			// Only Enter acts, confirming like the right button; other keys pass through.
			if (e.Key != System.Windows.Input.Key.Return)
			{
				return;
			}
			_viewModel.ConfirmButtonClickedCommand();
		}

		private void CompositeMarkerOnClick( object sender,  RoutedEventArgs e )
		{
			_viewModel.CompositeButtonClickedCommand();
		}

		private void ProductImage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Opens a separate window built from the current image URL and item name.
			var fullsizeImageControl = new WpfItemFullsizeImageControl(_viewModel.UrlImage, _viewModel.ItemName);
			fullsizeImageControl.Show();
		}

		private void BindViewModel()
		{
			// Callbacks run through Dispatcher.RunOnUiThread and are registered in _binds; the
			// TwoWay entry pushes Amount into the box and sends the box's TextChanged events back
			// through OnAmountTextChangedByUser.
			Core.Helpers.Mvvm.Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
				.ReadOnlyProperty(nameof(_viewModel.ItemName), OnProductNameChanged)
				.Subscribe(_viewModel.AmountFocusRequested, ViewModelAmountFocusRequested)
				.Subscribe(_viewModel.ConfirmDialogRequest, ViewModelOnConfirmDialogRequest)
				.Subscribe(_viewModel.CompositeItemsScreenRequest, ViewModelOnCompositeItemsScreenRequest)
				.ReadOnlyProperty(nameof(_viewModel.RightButtonBlocked), OnRightButtonBlockedChanged)
				.ReadOnlyProperty(nameof(_viewModel.SoftKeyboardOn), OnSoftKeyboardOnChanged)
				.ReadOnlyProperty(nameof(_viewModel.CancelButtonText), OnCancelButtonTextChanged)
				.ReadOnlyProperty(nameof(_viewModel.ConfirmButtonText), OnConfirmButtonTextChanged)
				.ReadOnlyProperty(nameof(_viewModel.AmountLabel), OnAmountLabelChanged)
				.ReadOnlyProperty(nameof(_viewModel.Article), OnArticleChanged)
				.ReadOnlyProperty(nameof(_viewModel.ScaleIconVisible), OnScaleIconVisibleChanged)
				.ReadOnlyProperty(nameof(_viewModel.ItemName), OnItemNameChanged)
				.ReadOnlyProperty(nameof(_viewModel.CompositeMarkerVisibility), OnCompositeMarkerVisibilityChanged)
				.ReadOnlyProperty(nameof(_viewModel.UrlImage), OnUrlImageChanged)
				.ReadOnlyProperty(nameof(_viewModel.BarcodeVisible), OnBarcodeVisibleChanged)
				.ReadOnlyProperty(nameof(_viewModel.ProductBarcode), OnProductBarcodeChanged)
				.ReadOnlyProperty(nameof(_viewModel.IsClosed), OnIsClosedChanged)
				.TwoWay(nameof(_viewModel.Amount), OnAmountChanged, (System.Windows.Controls.TextChangedEventArgs args) => OnAmountTextChangedByUser(args),
						Observable.FromEventPattern<System.Windows.Controls.TextChangedEventHandler, System.Windows.Controls.TextChangedEventArgs>(
									  AddAmountTextChangedHandler, RemoveAmountTextChangedHandler)
								  .Select(pattern => pattern.EventArgs))
				.Subscribe(_viewModel.ShowMessageRequested, ViewModelOnShowMessageRequested);
		}
	}
}
