/*
 * Holds the choice between an automatic and a manual card count, with the manual value kept in
 * fields for a 3 to 10 range. The wizard seeds IsAutoSelected and ManualValue from the stored
 * count and, when saving, stores Auto or casts ManualValue to the count enum. In split screen mode
 * the wizard adds or removes this step as other choices change, and a reinserted copy starts again
 * from these constructor defaults.
 */
namespace Cydevel.Core.Features.StartupWizard
{
    using Helpers.Mvvm;
    using Resources.Strings;

    public class StepNumberOfCardsViewModel : NotifyObject
    {
        private bool _isAutoSelected;

        public bool IsAutoSelected
        {
            get => _isAutoSelected;

            // StepDescription depends on this flag, so its change is raised as well.
            set
            {
                Set(ref _isAutoSelected, value);
                OnPropertyChanged(nameof(StepDescription));
            }
        }

        private string _autoText;

        public string AutoText
        {
            get => _autoText;
            set => Set(ref _autoText, value);
        }

        private string _manualText;

        public string ManualText
        {
            get => _manualText;
            set => Set(ref _manualText, value);
        }

        private string _procedureDescriptionText;
        public string ProcedureDescriptionText
        {
            get => _procedureDescriptionText;
            set => Set(ref _procedureDescriptionText, value);
        }

        private int _manualMin;

        public int ManualMin
        {
            get => _manualMin;
            set => Set(ref _manualMin, value);
        }

        private int _manualValue;

        public int ManualValue
        {
            get => _manualValue;
            set => Set(ref _manualValue, value);
        }

        private int _manualMax;

        public int ManualMax
        {
            get => _manualMax;
            set => Set(ref _manualMax, value);
        }

        /// <summary>
        /// The defaults are auto, with value 3 inside the range 3 to 10; the wizard constructor
        /// then replaces ManualValue and IsAutoSelected.
        /// </summary>
        public StepNumberOfCardsViewModel()
        {
            ManualValue = 3;
            ManualMin = 3;
            ManualMax = 10;
            IsAutoSelected = true;
            AutoText = CommonResources.startup_wizard_step_number_of_cards_auto_text;
            ManualText = CommonResources.startup_wizard_step_number_of_cards_manual_text;
            // Set once to the auto text; the text that follows the current choice is
            // StepDescription.
            ProcedureDescriptionText = CommonResources.startup_wizard_step_number_of_cards_procedure_description_auto_text;
        }

        //Description
        public string StepDescription => IsAutoSelected
            ? CommonResources.startup_wizard_step_number_of_cards_procedure_description_auto_text
            : CommonResources.startup_wizard_step_number_of_cards_procedure_description_manual_text;
    }
}
