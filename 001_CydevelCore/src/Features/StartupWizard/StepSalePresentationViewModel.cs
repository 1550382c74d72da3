/*
 * Holds the choice between showing the sale price list as cards or as a list, with two flags kept
 * opposite by the commands and cards as the default. The wizard seeds it from the stored view,
 * saves List or Thumbnail, and in split screen mode drops the number-of-cards step when the list
 * is chosen.
 */
namespace Cydevel.Core.Features.StartupWizard
{
    using Helpers.Mvvm;
    using Resources.Strings;

    public class StepSalePresentationViewModel : NotifyObject
    {
        private bool _isCardSelected;

        public bool IsCardSelected
        {
            get => _isCardSelected;
            set => Set(ref _isCardSelected, value);
        }

        private bool _isListSelected;

        public bool IsListSelected
        {
            get => _isListSelected;
            set => Set(ref _isListSelected, value);
        }

        private string _isListText;

        public string IsListText
        {
            get => _isListText;
            set => Set(ref _isListText, value);
        }

        private string _isCardText;

        public string IsCardText
        {
            get => _isCardText;
            set => Set(ref _isCardText, value);
        }

        public StepSalePresentationViewModel()
        {
            // This default is replaced by the wizard constructor with the stored view.
            IsCardSelected = true;
            IsCardText = CommonResources.startup_wizard_card_text;
            IsListText = CommonResources.startup_wizard_list_text;
        }

        //Description
        public string StepDescription => CommonResources.startup_wizard_step_sale_presentation_description;

        /// <summary>
        /// Both flags are set each time so exactly one stays true; the wizard reads IsListSelected
        /// when saving.
        /// </summary>
        public void CardsSelectedCommand()
        {
            IsCardSelected = true;
            IsListSelected = false;
        }

        public void ListSelectedCommand()
        {
            IsListSelected = true;
            IsCardSelected = false;
        }
    }
}
