/*
 * Holds the left or right placement choice as two flags that the click methods keep opposite,
 * defaulting to right. The wizard overwrites both from LeftHandedMode when it opens and saves only
 * IsLeftPlacementSelected, so the right flag serves the view alone. This step exists only in the
 * split screen list.
 */
namespace Cydevel.Core.Features.StartupWizard
{
    using Helpers.Mvvm;
    using Resources.Strings;

    public class StepCheckPlacementViewModel : NotifyObject
    {
        private bool _isLeftPlacementSelected;

        public bool IsLeftPlacementSelected
        {
            get => _isLeftPlacementSelected;
            set => Set(ref _isLeftPlacementSelected, value);
        }

        private bool _isRightPlacementSelected;

        public bool IsRightPlacementSelected
        {
            get => _isRightPlacementSelected;
            set => Set(ref _isRightPlacementSelected, value);
        }

        private string _leftPlacementText;

        public string LeftPlacementText
        {
            get => _leftPlacementText;
            set => Set(ref _leftPlacementText, value);
        }

        private string _rightPlacementText;

        public string RightPlacementText
        {
            get => _rightPlacementText;
            set => Set(ref _rightPlacementText, value);
        }

        //Description
        public string StepDescription => CommonResources.startup_wizard_step_check_placement_description;

        public StepCheckPlacementViewModel()
        {
            // This default is replaced by the wizard constructor with the stored mode.
            IsRightPlacementSelected = true;
            LeftPlacementText = CommonResources.startup_wizard_check_left_placement_text;
            RightPlacementText = CommonResources.startup_wizard_check_right_placement_text;
        }

        /// <summary>
        /// The other flag is cleared before this one is set, so both are never true at once.
        /// </summary>
        public void LeftPlacementClicked()
        {
            IsRightPlacementSelected = false;
            IsLeftPlacementSelected = true;
        }

        public void RightPlacementClicked()
        {
            IsRightPlacementSelected = true;
            IsLeftPlacementSelected = false;
        }
    }
}
