/*
 * Shows the details of one store document (titles, date, stores, comment, status panels,
 * attachments button and a version picker) by copying properties of a resolved
 * StoreDocumentDescriptionViewModel onto named XAML elements. The view model is initialised and
 * created in the constructor, started when the control loads and stopped when it unloads. Bindings
 * are built in SetupBinds on each load and released through _binds on unload. User actions go to
 * the view model as command calls. The view model's requests come back as subscribed callbacks: a
 * chosen version is raised again as DocumentVersionSelected, and an attachments request overlays a
 * dialog on the hosting NavigationWindow.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.StoreDocuments.Models;
using Cydevel.Core.Features.StoreDocuments.ViewModels;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Helpers.Controls;

namespace Cydevel.Wpf.Features.StoreDocuments
{
    /// <summary>
    /// Interaction logic for StoreDocumentInfoControl.xaml
    /// </summary>
    public partial class StoreDocumentInfoControl : UserControl, INotifyPropertyChanged
    {
        public event EventHandler Closed;
        /// <summary>
        /// Raised with the snapshot id the view model reports for the picked version; a null id is
        /// passed on unchanged.
        /// </summary>
        public event EventHandler<Guid?> DocumentVersionSelected;

        private readonly AccountContext _accountContext;
        private readonly Guid _storeDocumentId;
        private StoreDocumentDescriptionViewModel _viewModel;
        /// <summary>
        /// Backing list for DocumentVersions; each update swaps in a new collection rather than
        /// editing this one.
        /// </summary>
        private ObservableCollection<string> _documentVersions;
        /// <summary>
        /// Captured on load; the attachments dialog is added to and removed from this window's
        /// HostGrid.
        /// </summary>
        private NavigationWindow _navigationWindow;

        /// <summary>
        /// Raises PropertyChanged on set, so bindings against this control, which is its own
        /// DataContext, pick up a replaced list.
        /// </summary>
        public ObservableCollection<string> DocumentVersions
        {
            get { return _documentVersions; }
            set
            {
                _documentVersions = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Collects the registrations made in SetupBinds so that OnUnloaded can release them
        /// together.
        /// </summary>
        private readonly Disposable _binds = new Disposable();

        public StoreDocumentInfoControl(AccountContext accountContext, Guid storeDocumentId)
        {
            _accountContext = accountContext;
            _storeDocumentId = storeDocumentId;
            // The view model comes from the account's resolver, so it is tied to the account
            // passed in.
            _viewModel = accountContext.Resolver.Resolve<StoreDocumentDescriptionViewModel>();
            InitializeComponent();
            // The control is its own DataContext, so bindings in its XAML resolve against
            // properties such as DocumentVersions.
            DataContext = this;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // Init and CreateCommand run once per instance here, while StartCommand and
            // StopCommand pair with each load and unload.
            _viewModel.Init(storeDocumentId);
            _viewModel.CreateCommand();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Requires the control to sit inside a NavigationWindow: the cast throws otherwise,
            // and the attachments dialog depends on this reference.
            _navigationWindow = (NavigationWindow)Window.GetWindow(this);
            // Bindings are attached before StartCommand so that changes the view model raises once
            // started are not missed.
            SetupBinds();

            _viewModel.StartCommand();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Bindings are disposed first, so view-model changes raised while stopping no longer
            // reach the UI handlers.
            _binds.Dispose();
            _viewModel.StopCommand();
        }

        private void ViewModelOnOpenAttachmentsDialogRequest()
        {
            // Changes HostGrid's children on the UI thread, because WPF allows element trees to be
            // modified only from the dispatcher thread.
            Application.Current.Dispatcher.RunOnUiThread(() =>
            {
                var dialog = StoreDocumentAttachedFilesControl.CreateForInfo(_accountContext, _storeDocumentId);
                // When the dialog closes, it removes itself from the overlay and tells the view
                // model that the dialog is gone.
                dialog.Closed += (s, args) =>
                {
                    _navigationWindow.HostGrid.Children.Remove(dialog);
                    _viewModel.AttachmentsDialogClosedCommand();
                };

                _navigationWindow.HostGrid.Children.Add(dialog);
            });
        }

        private void ViewModelOnDocumentVersionSelectedRequest(Guid? obj)
        {
            DocumentVersionSelected?.Invoke(this, obj);
        }

        private void ViewModelOnCloseRequest()
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }


        private void ExplanatoryControl_OnButtonClicked(object sender, EventArgs e)
        {
            // Passes back the tag the explanatory panel was shown with, so the view model can tell
            // which message's button was pressed.
            _viewModel.ExplanatoryActionButtonClickCommand(ExplanatoryControl.ExplanatoryTag);
        }

        public event System.ComponentModel.PropertyChangedEventHandler
            PropertyChanged;

        [Properties.NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string
            propertyName = null)
        {
            PropertyChanged?.Invoke(this,
                new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private void AttachFilesOnClicked(object sender, RoutedEventArgs e)
        {
            _viewModel.DocumentAttachmentsClickCommand();
        }

        private void OnVersionTitleChanged(PropertyChangedEventArgs args)
        {
            VersionTitle.Text = _viewModel.VersionTitle;
        }

        private void OnTitleChanged(PropertyChangedEventArgs args)
        {
            Title.Text = _viewModel.Title;
        }

        private void OnAttachedFilesTitleChanged(PropertyChangedEventArgs args)
        {
            AttachFile.Content = _viewModel.AttachedFilesTitle;
        }

        private void OnStatusChanged(PropertyChangedEventArgs args)
        {
            // At most one status panel is visible. For Draft, only DraftGrid shows, and any status
            // other than Applied, Draft or Deleted collapses all three.
            AppliedGrid.Visibility = _viewModel.Status == StoreDocumentStatus.Applied ? Visibility.Visible : Visibility.Collapsed;
            DraftGrid.Visibility = _viewModel.Status == StoreDocumentStatus.Draft ? Visibility.Visible : Visibility.Collapsed;
            DeletedGrid.Visibility = _viewModel.Status == StoreDocumentStatus.Deleted ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnDateTitleChanged(PropertyChangedEventArgs args)
        {
            DateTitle.Text = _viewModel.DateTitle;
        }

        private void OnDateChanged(PropertyChangedEventArgs args)
        {
            Date.Text = _viewModel.Date;
        }

        private void OnFromStoreVisibleChanged(PropertyChangedEventArgs args)
        {
            FromStoreGrid.Visibility = _viewModel.FromStoreVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnToStoreVisibleChanged(PropertyChangedEventArgs args)
        {
            ToStoreGrid.Visibility = _viewModel.ToStoreVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnFromStoreTitleChanged(PropertyChangedEventArgs args)
        {
            FromStoreTitle.Text = _viewModel.FromStoreTitle;
        }

        private void OnFromStoreChanged(PropertyChangedEventArgs args)
        {
            FromStore.Text = _viewModel.FromStore;
        }

        private void OnToStoreTitleChanged(PropertyChangedEventArgs args)
        {
            ToStoreTitle.Text = _viewModel.ToStoreTitle;
        }

        private void OnToStoreChanged(PropertyChangedEventArgs args)
        {
            ToStore.Text = _viewModel.ToStore;
        }

        private void OnCommentTitleChanged(PropertyChangedEventArgs args)
        {
            CommentTitle.Text = _viewModel.CommentTitle;
        }

        private void OnCommentChanged(PropertyChangedEventArgs args)
        {
            Comment.Text = _viewModel.Comment;
        }

        private void OnExplanatoryChanged(PropertyChangedEventArgs args)
        {
            // Show receives the view model's title, description, button text, tag and message
            // type; with no explanatory value the panel is collapsed.
            if (_viewModel.Explanatory.HasValue)
            {
                var explanatory = _viewModel.Explanatory.Value;
                ExplanatoryControl.Show(explanatory.Title, explanatory.Description, explanatory.ButtonText, null, explanatory.Tag, explanatory.MessageType);
                return;
            }

            ExplanatoryControl.Visibility = Visibility.Collapsed;
        }

        private void OnProgressBarChanged(PropertyChangedEventArgs args)
        {
            // No progress value hides the bar; otherwise its text becomes the description and the
            // bar is shown.
            if (_viewModel.ProgressBar.HasNoValue)
            {
                ProgressBarControl.Visibility = Visibility.Collapsed;
                return;
            }

            ProgressBarControl.Description = _viewModel.ProgressBar.Value.Text;
            ProgressBarControl.Visibility = Visibility.Visible;
        }

        private void OnDocumentVersionsChanged(PropertyChangedEventArgs args)
        {
            // A null list is ignored, which leaves the versions already shown in place.
            if (_viewModel.DocumentVersions == null)
            {
                return;
            }

            // Replacing the collection resets the combobox selection, so the view model's index is
            // applied again afterwards. For versions A, B, C with SelectedDocumentVersion 2, the
            // list is swapped and index 2 (C) is reselected.
            DocumentVersions = new ObservableCollection<string>(_viewModel.DocumentVersions);
            DocumentVersionsCombobox.SelectedIndex = _viewModel.SelectedDocumentVersion;
        }

        private void OnSelectedDocumentVersionChanged(PropertyChangedEventArgs args)
        {
            // View-model side of the two-way link: moves the combobox to the view model's index.
            DocumentVersionsCombobox.SelectedIndex = _viewModel.SelectedDocumentVersion;
        }

        private void OnDocumentVersionSelectionChanged(SelectionChangedEventArgs args)
        {
            // UI side of the two-way link: copies the combobox index into the view model.
            _viewModel.SelectedDocumentVersion = DocumentVersionsCombobox.SelectedIndex;
        }

        /// <summary>
        /// These add and remove delegates let Observable.FromEventPattern attach to
        /// SelectionChanged when subscribed and detach when disposed.
        /// </summary>
        private void AddSelectionChangedHandler(SelectionChangedEventHandler handler)
        {
            DocumentVersionsCombobox.SelectionChanged += handler;
        }

        private void RemoveSelectionChangedHandler(SelectionChangedEventHandler handler)
        {
            DocumentVersionsCombobox.SelectionChanged -= handler;
        }

        private void SetupBinds()
        {
            // Each ReadOnlyProperty registers a handler for one view-model property name, TwoWay
            // links SelectedDocumentVersion with the combobox, and each Subscribe connects a
            // view-model request to a callback. All of these are tracked in _binds and dispatched
            // through Dispatcher.RunOnUiThread.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.VersionTitle), OnVersionTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.Title), OnTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.AttachedFilesTitle), OnAttachedFilesTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.Status), OnStatusChanged)
                .ReadOnlyProperty(nameof(_viewModel.DateTitle), OnDateTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.Date), OnDateChanged)
                .ReadOnlyProperty(nameof(_viewModel.FromStoreVisible), OnFromStoreVisibleChanged)
                .ReadOnlyProperty(nameof(_viewModel.ToStoreVisible), OnToStoreVisibleChanged)
                .ReadOnlyProperty(nameof(_viewModel.FromStoreTitle), OnFromStoreTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.FromStore), OnFromStoreChanged)
                .ReadOnlyProperty(nameof(_viewModel.ToStoreTitle), OnToStoreTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.ToStore), OnToStoreChanged)
                .ReadOnlyProperty(nameof(_viewModel.CommentTitle), OnCommentTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.Comment), OnCommentChanged)
                .ReadOnlyProperty(nameof(_viewModel.Explanatory), OnExplanatoryChanged)
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), OnProgressBarChanged)
                .ReadOnlyProperty(nameof(_viewModel.DocumentVersions), OnDocumentVersionsChanged)
                .TwoWay(nameof(_viewModel.SelectedDocumentVersion),
                        OnSelectedDocumentVersionChanged,
                        (SelectionChangedEventArgs args) =>
                        {
                            // Replacing the versions clears the selection (-1), which is not a version.
                            if (DocumentVersionsCombobox.SelectedIndex >= 0) OnDocumentVersionSelectionChanged(args);
                        },
                        Observable.FromEventPattern<SelectionChangedEventHandler, SelectionChangedEventArgs>(
                                      AddSelectionChangedHandler, RemoveSelectionChangedHandler)
                                  .Select(pattern => pattern.EventArgs))
                .Subscribe(_viewModel.DocumentVersionSelectedRequest, ViewModelOnDocumentVersionSelectedRequest)
                .Subscribe(_viewModel.OpenAttachmentsDialogRequest, ViewModelOnOpenAttachmentsDialogRequest);
        }
    }
}
