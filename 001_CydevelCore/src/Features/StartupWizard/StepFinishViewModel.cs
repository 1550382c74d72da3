/*
 * Supplies the finish step's text; the wizard uses this type to resize the dialog, set the done
 * text and raise close and restart.
 */
namespace Cydevel.Core.Features.StartupWizard
{
    using Helpers.Mvvm;
    using Resources.Strings;

    public class StepFinishViewModel : NotifyObject
    {
        private string _descriptionText;

        public string DescriptionText
        {
            get => _descriptionText;
            set => Set(ref _descriptionText, value);
        }

        public StepFinishViewModel()
        {
            DescriptionText = CommonResources.startup_wizard_step_finish_text;
        }
    }
}
