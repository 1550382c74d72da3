/*
 * Builds the list of five themes, reading each one's primary colour from the application
 * resources, and selects the theme stored in the settings. Assigning a different SelectedTheme
 * replaces the merged colour ResourceDictionary with the matching file, so the app recolours at
 * runtime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Wpf.Features.Infrastructure
{
    public class WpfAppThemeService : IAppThemeService
    {
        public List<AppTheme> Themes { get; }

        public WpfAppThemeService(IApplicationSettingsService applicationSettingsService)
        {
            if (applicationSettingsService == null)
            {
                throw new ArgumentNullException(nameof(applicationSettingsService));
            }

            // Each key must exist in Application.Current.Resources as a SolidColorBrush. A missing
            // key fails on `.Color`, and another resource type fails the cast. The Color text
            // takes the form #AARRGGBB.
            Themes = new List<AppTheme>
            {
                new(CommonResources.theme_red, AppThemeEnum.Red, -1,  ((System.Windows.Media.SolidColorBrush)Application.Current.Resources["PrimaryRedBrush"]).Color.ToString(), ""),
                new(CommonResources.theme_blue, AppThemeEnum.Blue, -1, ((System.Windows.Media.SolidColorBrush)Application.Current.Resources["PrimaryBlueBrush"]).Color.ToString(), ""),
                new(CommonResources.theme_green, AppThemeEnum.Green, -1, ((System.Windows.Media.SolidColorBrush)Application.Current.Resources["PrimaryGreenBrush"]).Color.ToString(), ""),
                new(CommonResources.theme_orange, AppThemeEnum.Orange, -1, ((System.Windows.Media.SolidColorBrush)Application.Current.Resources["PrimaryOrangeBrush"]).Color.ToString(), ""),
                new(CommonResources.theme_gray, AppThemeEnum.Gray, -1,((System.Windows.Media.SolidColorBrush)Application.Current.Resources["PrimaryGrayBrush"]).Color.ToString(), "")
            };

            // First throws if the saved theme matches no entry. Because `_selectedTheme` starts as
            // null, this first assignment also loads the colour dictionary at startup.
            SelectedTheme = Themes.First(x => x.AppThemeValue == applicationSettingsService.ApplicationSettings.CurrentTheme);
        }

        AppTheme _selectedTheme;

        /// <summary>
        /// The theme name is joined into the file name, so Red loads CydevelColorsRed.xaml; a new
        /// enum member needs a matching file.
        /// </summary>
        void SwitchTheme(string theme)
        {
            var dictionary = new ResourceDictionary
            {
                Source = new Uri("/Resources/Colors/CydevelColors" + theme + ".xaml", UriKind.Relative)
            };
            // Only the first dictionary whose source contains CydevelColors is replaced, so at
            // most one colour dictionary should be merged at a time.
            var colorsDictionary = Application.Current.Resources.MergedDictionaries.FirstOrDefault(x => x.Source.OriginalString.Contains("CydevelColors"));

            // The old colour dictionary is removed before the new one is added, so only one set of
            // colour keys stays merged.
            Application.Current.Resources.MergedDictionaries.Remove(colorsDictionary);
            Application.Current.Resources.MergedDictionaries.Add(dictionary);
        }

        public AppTheme SelectedTheme
        {
            get => _selectedTheme;
            set
            {
                // Assigning the current theme again returns early and skips reloading the
                // dictionary.
                if (_selectedTheme == value)
                {
                    return;
                }

                _selectedTheme = value;

                // Enum.GetName gives the member name, so AppThemeEnum.Blue becomes "Blue" and
                // loads CydevelColorsBlue.xaml.
                SwitchTheme(Enum.GetName(typeof(AppThemeEnum), _selectedTheme.AppThemeValue));
            }
        }
    }
}
