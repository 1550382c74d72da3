/*
 * Holds the choice between product cards with or without images as two flags that the click
 * methods keep opposite, defaulting to with images. The wizard seeds and saves the choice through
 * WithIconSelected, and in split screen mode it removes the number-of-cards step when
 * WithoutIconSelected is true.
 */
using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Core.Features.StartupWizard
{
    using Resources.Strings;

    public class StepCardWithIconsViewModel : NotifyObject
    {
        private bool _withIconSelected;

        public bool WithIconSelected
        {
            get => _withIconSelected;
            set => Set(ref _withIconSelected, value);
        }

        private bool _withoutIconSelected;

        public bool WithoutIconSelected
        {
            get => _withoutIconSelected;
            set => Set(ref _withoutIconSelected, value);
        }

        private string _withIconText;

        public string WithIconText
        {
            get => _withIconText;
            set => Set(ref _withIconText, value);
        }

        private string _withoutIconText;

        public string WithoutIconText
        {
            get => _withoutIconText;
            set => Set(ref _withoutIconText, value);
        }

        //Description
        public string StepDescription => CommonResources.startup_wizard_step_card_with_icons_description;

        public StepCardWithIconsViewModel()
        {
            // Only the "with" flag is set; the "without" flag starts false, which keeps the pair
            // consistent.
            WithIconSelected = true;
            WithoutIconText = CommonResources.startup_wizard_step_card_with_icons_without_text;
            WithIconText = CommonResources.startup_wizard_step_card_with_icons_with_text;
        }

        /// <summary>
        /// Both flags are set on every click so exactly one stays true, and a bound view gets both
        /// change notifications.
        /// </summary>
        public void WithIconsClicked()
        {
            WithoutIconSelected = false;
            WithIconSelected = true;
        }

        public void WithoutIconsClicked()
        {
            WithoutIconSelected = true;
            WithIconSelected = false;
        }
    }
}
