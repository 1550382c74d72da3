using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Core.Features.StartupWizard
{
    using Resources.Strings;

    /// <summary>
    /// One of two exclusive choices for the width of the price list area: average or large.
    /// </summary>
    public class StepStoreTabSizeViewModel : NotifyObject
    {
        private bool _isAverageSizeSelected;

        public bool IsAverageSizeSelected
        {
            get => _isAverageSizeSelected;
            set => Set(ref _isAverageSizeSelected, value);
        }

        private bool _isLargeSizeSelected;

        public bool IsLargeSizeSelected
        {
            get => _isLargeSizeSelected;
            set => Set(ref _isLargeSizeSelected, value);
        }

        public string AverageSizeText => CommonResources.startup_wizard_avarage_size_text;

        public string LargeSizeText => CommonResources.startup_wizard_large_size_text;

        //Description
        public string StepDescription => CommonResources.startup_wizard_step_store_tab_size_description;

        public StepStoreTabSizeViewModel()
        {
            // The wizard sets both flags from the saved width right after construction.
            IsAverageSizeSelected = true;
        }

        /// <summary>
        /// Both flags are set together so only one option ever shows as selected.
        /// </summary>
        public void AverageSizeClicked()
        {
            IsLargeSizeSelected = false;
            IsAverageSizeSelected = true;
        }

        public void LargeSizeClicked()
        {
            IsAverageSizeSelected = false;
            IsLargeSizeSelected = true;
        }
    }
}
