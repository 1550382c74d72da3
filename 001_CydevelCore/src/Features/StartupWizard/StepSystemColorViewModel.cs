using System;
using System.Collections.Generic;
using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Core.Features.StartupWizard
{
    using Resources.Strings;

    /// <summary>
    /// Colour theme step. The positions of ModeArray follow the theme enum's values: red, blue,
    /// green, orange, grey; exactly one of them is selected.
    /// </summary>
    public class StepSystemColorViewModel : NotifyObject
    {
        private readonly bool[] _modeArray = new bool[5];

        public IReadOnlyList<bool> ModeArray => _modeArray;

        public IReadOnlyList<string> ModeTexts { get; } = new[]
        {
            CommonResources.startup_wizard_step_system_color_red_text,
            CommonResources.startup_wizard_step_system_color_blue_text,
            CommonResources.startup_wizard_step_system_color_green_text,
            CommonResources.startup_wizard_step_system_color_orange_text,
            CommonResources.startup_wizard_step_system_color_grey_text
        };

        public string SaveText => CommonResources.startup_wizard_step_system_color_save_text;

        //Description
        public string StepDescription => CommonResources.startup_wizard_step_system_color_description;

        /// <summary>
        /// Position of the selected colour.
        /// </summary>
        public int SelectedMode => Array.IndexOf(_modeArray, true);

        public StepSystemColorViewModel()
        {
            _modeArray[0] = true;
        }

        /// <summary>
        /// Selecting a position clears the others; clearing the selected one leaves none selected
        /// until another is chosen.
        /// </summary>
        public void SetModeArrayElement(int index, bool value)
        {
            if (index < 0 || index >= _modeArray.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            if (value)
            {
                Array.Clear(_modeArray, 0, _modeArray.Length);
            }

            _modeArray[index] = value;
            OnPropertyChanged(nameof(ModeArray));
            OnPropertyChanged(nameof(SelectedMode));
        }
    }
}
