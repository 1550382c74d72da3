/*
 * Runs a multi-step startup wizard dialog whose step view models sit in an ordered list, built in
 * the constructor with eight steps in split screen mode or five otherwise, and seeded from
 * IStartupWizardService. GoNextCommand and GoBackCommand move CurrentVmIndex and CurrentVm
 * together and then call UpdateControlsOnStep, which refreshes the texts, counter, button states
 * and dialog size from the current step's type. Leaving the system colour step copies every
 * present step's choice into the service, persists it and applies the theme. In split screen mode
 * the number-of-cards step is removed or reinserted as the sale presentation and icon choices
 * change. Finishing raises the close and activity restart requests.
 */
namespace Cydevel.Core.Features.StartupWizard
{
    using Database.ApplicationDatabase.Entities;
    using Cydevel.Core.Features.Infrastructure;
    using Cydevel.Core.Features.Sale.ViewModels.SaleView;
    using Cydevel.Core.Features.Settings;
    using Cydevel.Core.Helpers.Mvvm;
    using Resources.Strings;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class StartupWizardViewModel : NotifyObject
    {
        /// <summary>
        /// Signals to the view: close is raised by CloseCommand, by going back to the intro and by
        /// finishing; activity restart is raised only from the finish step.
        /// </summary>
        public ViewRequest CloseDialogRequested { get; } = new ViewRequest();
        public ViewRequest ActivityRestartRequested { get; } = new ViewRequest();

        /// <summary>
        /// Order matters, because indexes drive navigation; the constructor replaces this initial
        /// list, and GoNextCommand can later shrink or grow it by one step.
        /// </summary>
        private readonly List<NotifyObject> _stepVms = new List<NotifyObject>();

        /// <summary>
        /// Every step uses 800x615 except the finish step, which uses the 500x400 pair below.
        /// </summary>
        private double _defaultWidth = 800;
        private double _defaultHeight = 615;
        private double _lastStepWidth = 500;
        private double _lastStepHeight = 400;

        /// <summary>
        /// Keyed by the step's type, as the step lists differ by device mode and the card count
        /// step comes and goes.
        /// </summary>
        private readonly Dictionary<System.Type, string> _stepDescriptions = new Dictionary<System.Type, string>
        {
            [typeof(StepIntroViewModel)] = CommonResources.startup_wizard_step_intro_description,
            [typeof(StepCheckPlacementViewModel)] = CommonResources.startup_wizard_step_check_placement_description,
            [typeof(StepStoreTabSizeViewModel)] = CommonResources.startup_wizard_step_store_tab_size_description,
            [typeof(StepSalePresentationViewModel)] = CommonResources.startup_wizard_step_sale_presentation_description,
            [typeof(StepNumberOfCardsViewModel)] = CommonResources.startup_wizard_step_number_of_cards_description,
            [typeof(StepCardWithIconsViewModel)] = CommonResources.startup_wizard_step_card_with_icons_description,
            [typeof(StepSystemColorViewModel)] = CommonResources.startup_wizard_step_system_color_description,
            [typeof(StepFinishViewModel)] = string.Empty
        };

        /// <summary>
        /// A cross is shown at index 0 and 1 because going back from either lands on the intro, and
        /// GoBackCommand closes the dialog there.
        /// </summary>
        public BackButtonIcon BackButtonIcon => CurrentVmIndex == 0 || CurrentVmIndex == 1 ? BackButtonIcon.Cross : BackButtonIcon.Arrow;

        private int _currentVmIndex;

        public int CurrentVmIndex
        {
            get => _currentVmIndex;
            set
            {
                // BackButtonIcon is computed from the index, so its change has to be raised here
                // too.
                Set(ref _currentVmIndex, value);
                OnPropertyChanged(nameof(BackButtonIcon));
            }
        }

        private NotifyObject _currentVm;

        /// <summary>
        /// Callers set this right after the index; UpdateControlsOnStep reads _currentVm, so it
        /// must be assigned first.
        /// </summary>
        public NotifyObject CurrentVm
        {
            get => _currentVm;
            set => Set(ref _currentVm, value);
        }

        private double _dialogWidth;

        public double DialogWidth
        {
            get => _dialogWidth;
            set => Set(ref _dialogWidth, value);
        }

        private bool _isGoBackButtonEnabled;

        public bool IsGoBackButtonEnabled
        {
            get => _isGoBackButtonEnabled;
            set => Set(ref _isGoBackButtonEnabled, value);
        }

        private bool _isNotLastStep;

        public bool IsNotLastStep
        {
            get => _isNotLastStep;
            set => Set(ref _isNotLastStep, value);
        }

        private IStartupWizardService _startupWizardService;
        private IAppThemeService _themeService;
        private IAppDeviceService _appDeviceService;
        private bool _isSplitScreenMode;

        public bool IsSplitScreenMode
        {
            get => _isSplitScreenMode;
            set => Set(ref _isSplitScreenMode, value);
        }

        private double _dialogHeight;

        public double DialogHeight
        {
            get => _dialogHeight;
            set => Set(ref _dialogHeight, value);
        }

        private string _stepCounterText;

        public string StepCounterText
        {
            get => _stepCounterText;
            set => Set(ref _stepCounterText, value);
        }

        private string _stepDescriptionText;

        public string StepDescriptionText
        {
            get => _stepDescriptionText;
            set => Set(ref _stepDescriptionText, value);
        }

        private string _goForwardButtonText;

        public string GoForwardButtonText
        {
            get => _goForwardButtonText; set => Set(ref _goForwardButtonText, value);
        }

        private string _goBackButtonText;

        public string GoBackButtonText
        {
            get => _goBackButtonText; set => Set(ref _goBackButtonText, value);
        }

        public string CloseButtonText => FromAndroidResources.sale_close_button;

        public StartupWizardViewModel(IStartupWizardService startupWizardService, IAppThemeService themeService, IAppDeviceService appDeviceService)
        {
            _appDeviceService = appDeviceService;
            _startupWizardService = startupWizardService;
            _themeService = themeService;
            IsSplitScreenMode = _appDeviceService.IsSplitScreenMode;

            // Split screen order is intro 0, placement 1, tab size 2, icons 3, sale presentation
            // 4, number of cards 5, colour 6, finish 7. The phone list has no placement, tab size
            // or number-of-cards step, so those lookups below find null and are skipped.
            _stepVms = _appDeviceService.IsSplitScreenMode
                ? new List<NotifyObject>
                {
                    new StepIntroViewModel(),
                    new StepCheckPlacementViewModel(),
                    new StepStoreTabSizeViewModel(),
                    new StepCardWithIconsViewModel(),
                    new StepSalePresentationViewModel(),
                    new StepNumberOfCardsViewModel(),
                    new StepSystemColorViewModel(),
                    new StepFinishViewModel()
                }
                : new List<NotifyObject>
                {
                    new StepIntroViewModel(),
                    new StepSalePresentationViewModel(),
                    new StepCardWithIconsViewModel(),
                    new StepSystemColorViewModel(),
                    new StepFinishViewModel()
                };

            // The index is still 0 here, so the first refresh shows the intro texts.
            CurrentVm = _stepVms[0];
            UpdateControlsOnStep();

            var stepCheckPlacementVm = _stepVms
                .OfType<StepCheckPlacementViewModel>()
                .FirstOrDefault();

            if (stepCheckPlacementVm != null)
            {
                // Both flags are set from one bool so exactly one option is selected.
                stepCheckPlacementVm.IsLeftPlacementSelected = _startupWizardService.LeftHandedMode;
                stepCheckPlacementVm.IsRightPlacementSelected = !_startupWizardService.LeftHandedMode;
            }

            var stepStoreTabSizeVm = _stepVms
                .OfType<StepStoreTabSizeViewModel>()
                .FirstOrDefault();

            if (stepStoreTabSizeVm != null)
            {
                stepStoreTabSizeVm.IsAverageSizeSelected =
                    _startupWizardService.PriceListAreaWidth == PriceListAreaWidth.Medium;

                // Any width other than Medium is shown as the large option.
                stepStoreTabSizeVm.IsLargeSizeSelected = _startupWizardService.PriceListAreaWidth != PriceListAreaWidth.Medium;
            }

            var stepSalePresentationViewModel = _stepVms
                .OfType<StepSalePresentationViewModel>()
                .FirstOrDefault();

            if (stepSalePresentationViewModel != null)
            {
                // Only Thumbnail shows the card option; every other view shows the list option.
                stepSalePresentationViewModel.IsCardSelected = _startupWizardService.PriceListView == PriceListView.Thumbnail;
                stepSalePresentationViewModel.IsListSelected = !stepSalePresentationViewModel.IsCardSelected;
            }

            var stepNumberOfCardsViewModel = _stepVms
                .OfType<StepNumberOfCardsViewModel>()
                .FirstOrDefault();

            if (stepNumberOfCardsViewModel != null)
            {
                stepNumberOfCardsViewModel.IsAutoSelected = _startupWizardService.SelectedThumbnailItemsCount == ThumbnailItemsCount.Auto;
                // The enum's numeric value replaces the step's default of 3, and it is copied even
                // when Auto is selected.
                stepNumberOfCardsViewModel.ManualValue = (int)_startupWizardService.SelectedThumbnailItemsCount;
            }

            var stepCardWithIconsViewModel = _stepVms
                .OfType<StepCardWithIconsViewModel>().FirstOrDefault();

            if (stepCardWithIconsViewModel != null)
            {
                stepCardWithIconsViewModel.WithIconSelected = _startupWizardService.ProductsViewMode == ProductsViewMode.WithImages;
                stepCardWithIconsViewModel.WithoutIconSelected = _startupWizardService.ProductsViewMode != ProductsViewMode.WithImages;
            }

            var stepSystemColorViewModel = _stepVms
                .OfType<StepSystemColorViewModel>().FirstOrDefault();

            if (stepSystemColorViewModel != null)
            {
                // The theme enum's numeric value is used as an index into the step's mode array;
                // SaveToService casts SelectedMode back the same way.
                int index = (int)_startupWizardService.CurrentTheme;
                stepSystemColorViewModel.SetModeArrayElement(index, true);
            }

            // Cleared as soon as the wizard opens, so it stays cleared even if the dialog is
            // closed before the save step.
            _startupWizardService.SetFirstStart(false);
        }


        /// <summary>
        /// On the finish step the close and restart requests are raised, but the method goes on;
        /// the index is then clamped back to the last entry, so the current step stays the finish
        /// step.
        /// </summary>
        public void GoNextCommand()
        {
            if (_currentVm is StepFinishViewModel)
            {
                CloseDialogRequested.OnNext();
                ActivityRestartRequested.OnNext();
            }

            // Settings are saved when moving forward from the colour step, the step whose forward
            // button carries the save text.
            if (_currentVm is StepSystemColorViewModel)
            {
                SaveToService();
            }

            CurrentVmIndex++;

            // Clamping keeps the index on the finish step when moving forward from it.
            if (CurrentVmIndex >= _stepVms.Count)
            {
                CurrentVmIndex = _stepVms.Count - 1;
            }


            // Decides again whether the number-of-cards step belongs, either when the new index
            // lands on it or when leaving sale presentation. Example in split screen: leaving sale
            // presentation at 4 with list selected removes the step at 5, so index 5 now holds the
            // colour step, and the count drops from 8 to 7.
            if (_stepVms[CurrentVmIndex] is StepNumberOfCardsViewModel || _currentVm is StepSalePresentationViewModel)
            {
                if (_appDeviceService.IsSplitScreenMode)
                {
                    var salePresentationVm = _stepVms.OfType<StepSalePresentationViewModel>().FirstOrDefault();
                    // Marks that cards were chosen and the step is missing; insertion below needs
                    // this and the with-icons choice together.
                    bool shouldAdd = false;

                    if (salePresentationVm != null)
                    {
                        if (salePresentationVm.IsListSelected)
                        {
                            var listElementsToRemove = _stepVms.OfType<StepNumberOfCardsViewModel>().ToArray();

                            foreach (var item in listElementsToRemove)
                            {
                                _stepVms.Remove(item);
                            }
                        }
                        else
                        {
                            if (_stepVms.OfType<StepNumberOfCardsViewModel>().FirstOrDefault() == null)
                            {
                                shouldAdd = true;
                            }
                        }
                    }

                    var cardWithIconsVm = _stepVms.OfType<StepCardWithIconsViewModel>().FirstOrDefault();

                    if (cardWithIconsVm != null)
                    {
                        // Choosing no icons removes the step even when cards were chosen.
                        if (cardWithIconsVm.WithoutIconSelected)
                        {
                            var listElementsToRemove = _stepVms.OfType<StepNumberOfCardsViewModel>().ToArray();

                            foreach (var item in listElementsToRemove)
                            {
                                _stepVms.Remove(item);
                            }
                        }
                        else
                        {
                            if (_stepVms.OfType<StepNumberOfCardsViewModel>().FirstOrDefault() == null && shouldAdd)
                            {
                                // Index 5 is this step's place right after sale presentation in
                                // the split screen order.
                                _stepVms.Insert(5, new StepNumberOfCardsViewModel());
                            }
                        }
                    }
                }
            }


            // Read after the list changes, so a removed step is skipped and an inserted one is
            // shown next.
            CurrentVm = _stepVms[CurrentVmIndex];
            UpdateControlsOnStep();
        }

        public void CloseCommand()
        {
            CloseDialogRequested.OnNext();
        }

        /// <summary>
        /// Only steps in the list are copied, so settings for missing steps, such as the phone
        /// list's absent steps or a removed number-of-cards step, keep the values the service
        /// loaded.
        /// </summary>
        private void SaveToService()
        {
            var stepCheckPlacementVm = _stepVms
                .OfType<StepCheckPlacementViewModel>()
                .FirstOrDefault();

            if (stepCheckPlacementVm != null)
            {
                _startupWizardService.LeftHandedMode = stepCheckPlacementVm.IsLeftPlacementSelected;
            }

            var stepStoreTabSizeVm = _stepVms
                .OfType<StepStoreTabSizeViewModel>()
                .FirstOrDefault();

            if (stepStoreTabSizeVm != null)
            {
                // Average maps to Medium, and anything else to Large.
                _startupWizardService.PriceListAreaWidth = stepStoreTabSizeVm.IsAverageSizeSelected ? PriceListAreaWidth.Medium : PriceListAreaWidth.Large;
            }

            var stepNumberOfCardsVm = _stepVms
                .OfType<StepNumberOfCardsViewModel>()
                .FirstOrDefault();

            if (stepNumberOfCardsVm != null)
            {
                // Auto wins; otherwise the manual number is cast straight to the enum.
                _startupWizardService.SelectedThumbnailItemsCount = stepNumberOfCardsVm.IsAutoSelected ? ThumbnailItemsCount.Auto : (ThumbnailItemsCount)stepNumberOfCardsVm.ManualValue;
            }

            var stepSalePresentationViewModel = _stepVms
                .OfType<StepSalePresentationViewModel>()
                .FirstOrDefault();

            if (stepSalePresentationViewModel != null)
            {
                // List maps to List, and anything else to Thumbnail.
                _startupWizardService.PriceListView = stepSalePresentationViewModel.IsListSelected ? PriceListView.List : PriceListView.Thumbnail;
            }

            var stepCardWithIconsViewModel = _stepVms
                .OfType<StepCardWithIconsViewModel>()
                .FirstOrDefault();

            if (stepCardWithIconsViewModel != null)
            {
                _startupWizardService.ProductsViewMode = stepCardWithIconsViewModel.WithIconSelected ? ProductsViewMode.WithImages : ProductsViewMode.WithoutImages;
            }

            var stepSystemColorViewModel = _stepVms.OfType<StepSystemColorViewModel>().FirstOrDefault();

            if (stepSystemColorViewModel != null)
            {
                _startupWizardService.CurrentTheme = (AppThemeEnum)stepSystemColorViewModel.SelectedMode;
            }

            // Persists first, then applies the chosen theme; First throws
            // InvalidOperationException if no theme has a matching value.
            _startupWizardService.SaveToService();
            _themeService.SelectedTheme = _themeService.Themes.First(theme => theme.AppThemeValue == _startupWizardService.CurrentTheme);
        }

        /// <summary>
        /// The index is clamped at 0. Reaching the intro closes the dialog: from index 1, back goes
        /// to 0 and closes; on the intro, whose back button shows the later text, it stays at 0 and
        /// closes.
        /// </summary>
        public void GoBackCommand()
        {
            CurrentVmIndex--;

            if (CurrentVmIndex < 0)
            {
                CurrentVmIndex = 0;
            }

            CurrentVm = _stepVms[CurrentVmIndex];
            UpdateControlsOnStep();

            if (CurrentVm is StepIntroViewModel)
            {
                CloseDialogRequested.OnNext();
            }
        }

        /// <summary>
        /// Reads _currentVm, so CurrentVm must already be set. The description lookup throws
        /// KeyNotFoundException for a step type missing from the dictionary.
        /// </summary>
        private void UpdateControlsOnStep()
        {
            StepDescriptionText = _stepDescriptions[_currentVm.GetType()];
            // Count minus 2 leaves out the intro and finish. Example: split screen with 8 steps
            // shows "1/6" on placement; after the number-of-cards step is removed it becomes "/5",
            // and the phone list of 5 gives "/3".
            StepCounterText = $"{CurrentVmIndex}/{_stepVms.Count - 2}";
            // Only the placement step disables back; the phone list has no such step, so back
            // stays enabled there.
            IsGoBackButtonEnabled = !(_currentVm is StepCheckPlacementViewModel);
            IsNotLastStep = !(_currentVm is StepFinishViewModel);
            DialogWidth = _currentVm is StepFinishViewModel ? _lastStepWidth : _defaultWidth;
            DialogHeight = (_currentVm is StepFinishViewModel) ? _lastStepHeight : _defaultHeight;

            switch (_currentVm)
            {
                case StepIntroViewModel _:
                    GoBackButtonText = CommonResources.startup_wizard_step_intro_later_text;
                    GoForwardButtonText = CommonResources.startup_wizard_step_intro_now_text;
                    break;
                case StepSystemColorViewModel _:
                    GoBackButtonText = CommonResources.common_back;
                    GoForwardButtonText = CommonResources.startup_wizard_step_system_color_save_text;
                    break;
                // The back text is not set here, so it keeps the value from the step shown before.
                case StepFinishViewModel _:
                    GoForwardButtonText = CommonResources.startup_wizard_step_finish_done_text;
                    break;
                default:
                    GoBackButtonText = CommonResources.common_back;
                    GoForwardButtonText = CommonResources.common_next;
                    break;
            }
        }

        public void CreateCommand()
        {
        }

        public void StartCommand()
        {
        }

        public void StopCommand()
        {
        }
    }
}
