/*
 * Runs a form for a referral client's details (card number and type, names, gender, birth date,
 * phone, city, email) on top of a ReferralEditClientViewModel. The constructor prepares the view
 * model for either a new client or an existing referral. Loaded attaches input filters and focus
 * handlers, binds controls to view-model properties and request streams, then starts the view
 * model. Unloaded tears this down again. Confirm, session and date-picker dialogs are added as
 * children of MainContainerGrid, and each is removed when it reports its result back through a
 * listener method or an event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using ConfirmDialogButton = Cydevel.Core.Helpers.ViewModel.ConfirmDialogButton;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Referral;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Statistics;
using Cydevel.Wpf.Helpers.Controls;
using Cydevel.Wpf.Helpers.PreviewTextBox;
using Cydevel.Wpf.Properties;

namespace Cydevel.Wpf.Features.Referral
{
	public partial class EditClientControl
		: ConfirmDialog.IOnConfirmDialogResultListener,
			INotifyPropertyChanged,
			DatePickerControl.IOnDatePickerDialogResultListener
	{
		/// <summary>
		/// Raised with the view model's close arguments whenever its CloseRequest stream emits; the
		/// control itself does not remove or hide anything here.
		/// </summary>
		public event EventHandler<ReferralViewModelCloseArgs> OnCloseRequested;

		/// <summary>
		/// Holds every binding and subscription made in BindViewModel; disposing it on Unloaded
		/// stops all view-model-to-control updates at once.
		/// </summary>
		private readonly Disposable _binds = new Disposable();
		private readonly ReferralEditClientViewModel _viewModel;
		private readonly AccountContext _accountContext;
		/// <summary>
		/// Assigned on Loaded by casting the hosting window, so the cast throws if the control is
		/// hosted in a window of another type.
		/// </summary>
		private NavigationWindow _navigationWindow = null;
		private ObservableCollection<string> _cardStrategies;
		private ObservableCollection<string> _genders;

		/// <summary>
		/// Matches any character outside 0-9, so a match means the typed text must be rejected.
		/// </summary>
		private readonly Regex _regexForNumbers = new Regex("[^0-9]+");
		/// <summary>
		/// Same idea as the card filter, but '+' and '-' are also accepted so phone formats like
		/// +7-900 pass.
		/// </summary>
		private readonly Regex _regexForPhoneNumbers = new Regex("[^0-9+-]+");

		/// <summary>
		/// A null referral starts a new client; a non-null one loads that referral for editing.
		/// DataContext is the control itself, not the view model, so any XAML bindings resolve
		/// against CardStrategies and Genders here.
		/// </summary>
		public EditClientControl(AccountContext accountContext, Core.Features.Sale.Domain.Referral referral = null)
		{
			_accountContext = accountContext;
			_viewModel = accountContext.Resolver.Resolve<ReferralEditClientViewModel>();
			InitializeComponent();
			// Each snackbar message stays on screen for 1500 ms.
			Snackbar.MessageQueue = new MaterialDesignThemes.Wpf
				.SnackbarMessageQueue(TimeSpan.FromMilliseconds(1500));
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
			if (referral == null)
			{
				_viewModel.InitFillClientInfo();
			}
			else
			{
				_viewModel.InitEditCard(referral);
			}
			_viewModel.CreateCommand();
			ApplyLocalization();
			DataContext = this;
		}

		/// <summary>
		/// Runs each time the control is loaded, after the visual tree exists, which is why the
		/// window lookup and control event hookups happen here rather than in the constructor.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			_navigationWindow = (NavigationWindow)Window.GetWindow(this);

			CardNumber.PreviewTextChanged += OnCardNumberTextChanged;
			Phone.PreviewTextChanged += OnPhoneNumberTextChanged;
			// GotFocus and LostFocus both send the control's current IsFocused value, so the view
			// model receives true on entering the field and false on leaving it.
			UserEmail.GotFocus += (o, a) => { _viewModel.EmailFocusChangedCommand(UserEmail.IsFocused); };
			Phone.GotFocus += (o, a) => { _viewModel.PhoneFocusChangedCommand(Phone.IsFocused); };
			UserEmail.LostFocus += (o, a) => { _viewModel.EmailFocusChangedCommand(UserEmail.IsFocused); };
			Phone.LostFocus += (o, a) => { _viewModel.PhoneFocusChangedCommand(Phone.IsFocused); };
			// Focusing the birth date field opens the date picker dialog instead of relying on
			// typed input.
			BirthDate.GotFocus += (o, a) => { InitDatePicker(); };

			// Bindings are created before StartCommand so the controls are already subscribed when
			// the view model starts publishing values.
			BindViewModel();
			_viewModel.StartCommand();
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// Bindings are disposed before the view model stops, so nothing it emits while
			// stopping reaches the controls.
			_binds.Dispose();
			_viewModel.StopCommand();
		}

		/// <summary>
		/// Setting Handled to true rejects the input. For example, "12a" matches because of 'a' and
		/// is rejected, while "123" is let through. Null or empty text is always allowed.
		/// </summary>
		private void OnCardNumberTextChanged(object sender, PreviewTextChangedEventArgs e)
		{
			if (string.IsNullOrEmpty(e.Text))
			{
				e.Handled = false;
				return;
			}
			e.Handled = _regexForNumbers.IsMatch(e.Text);
		}

		/// <summary>
		/// For example, "+7-900" is accepted, but "(900)" is rejected because parentheses are not
		/// in the allowed set.
		/// </summary>
		private void OnPhoneNumberTextChanged(object sender, PreviewTextChangedEventArgs e)
		{
			if (string.IsNullOrEmpty(e.Text))
			{
				e.Handled = false;
				return;
			}
			e.Handled = _regexForPhoneNumbers.IsMatch(e.Text);
		}

		/// <summary>
		/// Rebuilt as a new collection whenever the view model's CardTypes changes; the setter
		/// raises PropertyChanged so the replaced collection reaches bindings.
		/// </summary>
		public ObservableCollection<string> CardStrategies
		{
			get => _cardStrategies;
			set
			{
				_cardStrategies = value;
				OnPropertyChanged();
			}
		}

		public ObservableCollection<string> Genders
		{
			get => _genders;
			set
			{
				_genders = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Copies the request into new args. Without a negative label, the two-argument form is
		/// used and any positive label is dropped too. Otherwise both labels are passed, with null
		/// in the third position. This control is the listener, so the choice comes back through
		/// OnDialogResult.
		/// </summary>
		private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs args)
		{
			var dialog = new ConfirmDialog(
				args.NegativeButtonLabel == null
					? new ConfirmDialogRequestedArgs(args.Tag, args.Message)
					: new ConfirmDialogRequestedArgs(
						args.Tag,
						args.Message,
						null,
						args.PositiveButtonLabel,
						args.NegativeButtonLabel
					),
				this
			);
			SetDialogAboveCurrent(dialog);
			MainContainerGrid.Children.Add(dialog);
		}

		private void ViewModelOnWindowCloseRequested(ReferralViewModelCloseArgs args)
		{
			OnCloseRequested?.Invoke(this, args);
		}

		private void ViewModelOnToastRequested(string message)
		{
			Application.Current.Dispatcher.RunOnUiThread(() =>
			{
				Snackbar.MessageQueue.Enqueue(message);
			});
		}

		private void ViewModelOnCardNumberCameraScannerRequested()
		{
		}

		private void ViewModelOnConfirmSessionRequest(ConfirmSessionArgs args)
		{
			// When the session dialog reports, the request's tag, the cancelled flag and the
			// returned session go to the view model, and the dialog is taken off the grid.
			var confirmSessionDialog = new ConfirmSessionControl(_accountContext, args.Session);
			confirmSessionDialog.OnConfirmSessionResult += (o, e) =>
			{
				_viewModel.ConfirmSessionRequestResultCommand(args.Tag, e.Cancelled, e.Session);
				MainContainerGrid.Children.Remove(confirmSessionDialog);
			};

			SetDialogAboveCurrent(confirmSessionDialog);
			MainContainerGrid.Children.Add(confirmSessionDialog);
		}

		/// <summary>
		/// Sets static texts; the toolbar title is later overwritten by the Title binding whenever
		/// the view model reports that property.
		/// </summary>
		private void ApplyLocalization()
		{
			ToolBarTitle.Content = ReferralResources.IssueBonusCard;
			CardTypesTitle.Content = ReferralResources.CardType;
			LeftButton.Content = CommonResources.common_cancel.ToUpper();
			RightButton.Content = CommonResources.common_ok.ToUpper();
			GenderTitle.Content = CommonResources.Gender;
		}

		private void BackButtonOnClick(object sender, RoutedEventArgs e)
		{
			_viewModel.CancelCommand();
		}

		private void LeftButtonOnClick(object sender, RoutedEventArgs e)
		{
			_viewModel.CancelCommand();
		}

		private void RightButtonOnClick(object sender, RoutedEventArgs e)
		{
			_viewModel.ApplyCommand();
		}

		private void RemoveBirthdateOnClick(object sender, RoutedEventArgs e)
		{
			_viewModel.ClearBirthDateCommand();
		}

		/// <summary>
		/// The lower bound is today's month and day, 150 years earlier. 29 February becomes 28 so
		/// the constructor cannot fail when that earlier year is not a leap year.
		/// </summary>
		private void InitDatePicker()
		{
			var now = DateTime.Now;
			var minimumDate = new DateTime(
				now.Year - 150,
				now.Month,
				now.Month == 2 && now.Day == 29 ? 28 : now.Day
			);
			// With no birth date, the picker opens on today's month and day 30 years back.
			var year = _viewModel.BirthDate?.Year ?? now.Year - 30;
			var month = _viewModel.BirthDate?.Month ?? now.Month;
			var day = _viewModel.BirthDate?.Day ?? now.Day;
			// Any 29 February start day, whether from a stored birth date or from today, is moved
			// to the 28th, since the chosen year may lack that day.
			if (month == 2 && day == 29)
			{
				day -= 1;
			}
			var dialog = DatePickerControl.InitDatePicker(
				new DateTime(year, month, day),
				minimumDate,
				now,
				this
			);
			SetDialogAboveCurrent(dialog);
			MainContainerGrid.Children.Add(dialog);
		}

		/// <summary>
		/// Only DialogButton.Positive maps to the view model's Positive; every other button value
		/// is reported as Negative.
		/// </summary>
		public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
		{
			_viewModel.ConfirmDialogResultCommand(
				tag,
				button == Helpers.Dialogs.DialogButton.Positive
					? ConfirmDialogButton.Positive
					: ConfirmDialogButton.Negative
			);
			MainContainerGrid.Children.Remove(dialog);
		}

		/// <summary>
		/// Row 0 with a span of 3 stretches the dialog across all rows. Because dialogs are added
		/// after the form's children, they draw above it.
		/// </summary>
		private void SetDialogAboveCurrent(UIElement dialog)
		{
			Grid.SetRow(dialog, 0);
			Grid.SetRowSpan(dialog, 3);
		}

		/// <summary>
		/// Writing BirthDate triggers its read-only binding, which refreshes the birth date text
		/// with the short date format.
		/// </summary>
		public void OnDialogResult(DatePickerControl dialog, DateTime selectedDate)
		{
			_viewModel.BirthDate = selectedDate;
			MainContainerGrid.Children.Remove(dialog);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private void KeyboardButtonOnClick(object sender, RoutedEventArgs e)
		{
			// Delegates to WindowsAtolConfigurator.StartKeyboard; nothing from the form is passed.
			global::Fiscal.Atol10.Windows.WindowsAtolConfigurator.StartKeyboard();
		}

		/// <summary>
		/// ReadOnlyProperty pushes a view-model property into a control when that property changes.
		/// TwoWay also feeds the control's TextChanged or SelectionChanged events back into the
		/// view model. All updates run through Dispatcher.RunOnUiThread and are owned by _binds.
		/// Error labels are visible only while their error text is non-empty. A null CardTypes
		/// becomes an empty list. The Subscribe calls route the request streams to the handlers
		/// above.
		/// </summary>
		private void BindViewModel()
		{
			Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
				.ReadOnlyProperty(nameof(_viewModel.Title), _ => ToolBarTitle.Content = _viewModel.Title)
				.TwoWay(nameof(_viewModel.CardNumber),
				        _ => CardNumber.Text = _viewModel.CardNumber,
				        (TextChangedEventArgs _) => _viewModel.CardNumber = CardNumber.Text,
				        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
				                      h => CardNumber.TextChanged += h,
				                      h => CardNumber.TextChanged -= h)
				                  .Select(pattern => pattern.EventArgs))
				.ReadOnlyProperty(nameof(_viewModel.CardNumberError), _ =>
					CardNumberError.Visibility = string.IsNullOrEmpty(_viewModel.CardNumberError) ? Visibility.Collapsed : Visibility.Visible)
				.ReadOnlyProperty(nameof(_viewModel.CardTypesVisible), _ =>
					CardTypesGrid.Visibility = _viewModel.CardTypesVisible ? Visibility.Visible : Visibility.Collapsed)
				.ReadOnlyProperty(nameof(_viewModel.CardTypes), _ =>
					CardStrategies = new ObservableCollection<string>(_viewModel.CardTypes ?? new string[0]))
				.TwoWay(nameof(_viewModel.SelectedCardType),
				        _ => CardTypesCombobox.SelectedIndex = _viewModel.SelectedCardType,
				        (SelectionChangedEventArgs _) => _viewModel.SelectedCardType = CardTypesCombobox.SelectedIndex,
				        Observable.FromEventPattern<SelectionChangedEventHandler, SelectionChangedEventArgs>(
				                      h => CardTypesCombobox.SelectionChanged += h,
				                      h => CardTypesCombobox.SelectionChanged -= h)
				                  .Select(pattern => pattern.EventArgs))
				.TwoWay(nameof(_viewModel.LastName),
				        _ => LastName.Text = _viewModel.LastName,
				        (TextChangedEventArgs _) => _viewModel.LastName = LastName.Text,
				        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
				                      h => LastName.TextChanged += h,
				                      h => LastName.TextChanged -= h)
				                  .Select(pattern => pattern.EventArgs))
				.TwoWay(nameof(_viewModel.FirstName),
				        _ => FirstName.Text = _viewModel.FirstName,
				        (TextChangedEventArgs _) => _viewModel.FirstName = FirstName.Text,
				        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
				                      h => FirstName.TextChanged += h,
				                      h => FirstName.TextChanged -= h)
				                  .Select(pattern => pattern.EventArgs))
				.TwoWay(nameof(_viewModel.Patronimyc),
				        _ => Patronimyc.Text = _viewModel.Patronimyc,
				        (TextChangedEventArgs _) => _viewModel.Patronimyc = Patronimyc.Text,
				        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
				                      h => Patronimyc.TextChanged += h,
				                      h => Patronimyc.TextChanged -= h)
				                  .Select(pattern => pattern.EventArgs))
				.ReadOnlyProperty(nameof(_viewModel.Genders), _ => Genders = new ObservableCollection<string>(_viewModel.Genders))
				.TwoWay(nameof(_viewModel.SelectedGender),
				        _ => GenderCombobox.SelectedIndex = _viewModel.SelectedGender,
				        (SelectionChangedEventArgs _) => _viewModel.SelectedGender = GenderCombobox.SelectedIndex,
				        Observable.FromEventPattern<SelectionChangedEventHandler, SelectionChangedEventArgs>(
				                      h => GenderCombobox.SelectionChanged += h,
				                      h => GenderCombobox.SelectionChanged -= h)
				                  .Select(pattern => pattern.EventArgs))
				.ReadOnlyProperty(nameof(_viewModel.BirthDate), _ => BirthDate.Text = _viewModel.BirthDate?.ToString("d"))
				.TwoWay(nameof(_viewModel.Phone),
				        _ => Phone.Text = _viewModel.Phone,
				        (TextChangedEventArgs _) => _viewModel.Phone = Phone.Text,
				        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
				                      h => Phone.TextChanged += h,
				                      h => Phone.TextChanged -= h)
				                  .Select(pattern => pattern.EventArgs))
				.ReadOnlyProperty(nameof(_viewModel.PhoneError), _ =>
					PhoneError.Visibility = string.IsNullOrEmpty(_viewModel.PhoneError) ? Visibility.Collapsed : Visibility.Visible)
				.TwoWay(nameof(_viewModel.City),
				        _ => City.Text = _viewModel.City,
				        (TextChangedEventArgs _) => _viewModel.City = City.Text,
				        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
				                      h => City.TextChanged += h,
				                      h => City.TextChanged -= h)
				                  .Select(pattern => pattern.EventArgs))
				.TwoWay(nameof(_viewModel.Email),
				        _ => UserEmail.Text = _viewModel.Email,
				        (TextChangedEventArgs _) => _viewModel.Email = UserEmail.Text,
				        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
				                      h => UserEmail.TextChanged += h,
				                      h => UserEmail.TextChanged -= h)
				                  .Select(pattern => pattern.EventArgs))
				.ReadOnlyProperty(nameof(_viewModel.EmailError), _ =>
					EmailError.Visibility = string.IsNullOrEmpty(_viewModel.EmailError) ? Visibility.Collapsed : Visibility.Visible)
				.ReadOnlyProperty(nameof(_viewModel.Inactive), _ =>
					Inactive.Visibility = _viewModel.Inactive ? Visibility.Visible : Visibility.Collapsed)
				.ReadOnlyProperty(nameof(_viewModel.ProgressBar), _ =>
				{
					// ProgressBar is nullable: null hides the bar and clears its description, and
					// a value shows it with that value's Text.
					ProgressBarControl.Visibility = _viewModel.ProgressBar.HasValue ? Visibility.Visible : Visibility.Collapsed;
					ProgressBarControl.Description = _viewModel.ProgressBar.HasValue ? _viewModel.ProgressBar.Value.Text : string.Empty;
				})
				.Subscribe(_viewModel.AlertDialogRequest, ViewModelOnConfirmDialogRequested)
				.Subscribe(_viewModel.CloseRequest, ViewModelOnWindowCloseRequested)
				.Subscribe(_viewModel.ToastRequested, ViewModelOnToastRequested)
				.Subscribe(_viewModel.CardNumberCameraScannerRequested, ViewModelOnCardNumberCameraScannerRequested)
				.Subscribe(_viewModel.ConfirmSessionRequest, ViewModelOnConfirmSessionRequest);
		}
	}
}
