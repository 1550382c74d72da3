/*
 * Supplies the intro step's title and description. The wizard reacts to this type: it sets the
 * later and now button texts, and landing here through the back command closes the dialog.
 */
namespace Cydevel.Core.Features.StartupWizard
{
    using Helpers.Mvvm;
    using Resources.Strings;

    public sealed class StepIntroViewModel : NotifyObject
    {
        private string _titleText;

        public string TitleText
        {
            get => _titleText;
            set => Set(ref _titleText, value);
        }

        private string _descriptionText;

        public string DescriptionText
        {
            get => _descriptionText;
            set => Set(ref _descriptionText, value);
        }

        public StepIntroViewModel()
        {
            TitleText = CommonResources.startup_welcome_title;
            DescriptionText = CommonResources.startup_welcome_description;
        }
    }
}
