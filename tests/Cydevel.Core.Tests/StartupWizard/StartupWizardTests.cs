/*
 * Runs the first-start wizard after sign-in and checks where its choices end up. The drawer's
 * StartCommand must ask for the wizard. Each step is then answered through its own view model,
 * with the step descriptions confirming the wizard's position. Last, the theme is checked on the
 * platform and the saved settings are read through a fresh composition root over the same folder.
 */
using System;
using System.Threading.Tasks;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Features.StartupWizard;
using Cydevel.Core.Resources.Strings;
using Cydevel.Core.Tests.Roots;
using Xunit;

namespace Cydevel.Core.Tests.StartupWizard
{
    public class StartupWizardTests
    {
        [Fact]
        public async Task TheFirstRunWizardSavesTheChosenSettings()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var drawer = program.Application.Resolve<DrawerViewModel>();
                var asked = false;
                // The subscription has to be in place before StartCommand, which raises the
                // request.
                drawer.ShowStartupWizardRequested.Subscribe(_ => asked = true);
                drawer.CreateCommand(null);
                drawer.StartCommand();
                Assert.True(asked);

                var wizard = program.Application.Resolve<StartupWizardViewModel>();
                var closed = false;
                wizard.CloseDialogRequested.Subscribe(_ => closed = true);
                // A wrong step makes the cast that follows throw, so the description asserts catch
                // a misplaced step first with a clearer message.
                wizard.GoNextCommand();
                Assert.Equal(CommonResources.startup_wizard_step_check_placement_description, wizard.StepDescriptionText);
                ((StepCheckPlacementViewModel)wizard.CurrentVm).LeftPlacementClicked();
                wizard.GoNextCommand();
                Assert.Equal(CommonResources.startup_wizard_step_store_tab_size_description, wizard.StepDescriptionText);
                ((StepStoreTabSizeViewModel)wizard.CurrentVm).LargeSizeClicked();
                wizard.GoNextCommand();
                ((StepCardWithIconsViewModel)wizard.CurrentVm).WithoutIconsClicked();
                wizard.GoNextCommand();
                Assert.Equal(CommonResources.startup_wizard_step_sale_presentation_description, wizard.StepDescriptionText);
                ((StepSalePresentationViewModel)wizard.CurrentVm).ListSelectedCommand();
                wizard.GoNextCommand();
                // List view without icons leaves out the card count step.
                ((StepSystemColorViewModel)wizard.CurrentVm).SetModeArrayElement((int)AppThemeEnum.Blue, true);
                wizard.GoNextCommand();
                // After the colour step comes the finish step, and one more GoNextCommand closes
                // the dialog.
                Assert.IsType<StepFinishViewModel>(wizard.CurrentVm);
                wizard.GoNextCommand();

                Assert.True(closed);
                // The theme is applied to the platform at once, before the background writes are
                // finished.
                Assert.Equal(AppThemeEnum.Blue, program.Root.Platform.SelectedTheme.AppThemeValue);
                // Settings are written in the background: a read queued behind the writes waits for them.
                await new global::Database.Mobile.Sqlite.SQLiteDatabaseAsyncDecorator(program.Application.Resolve<global::Cydevel.Core.Database.ApplicationDatabase.IApplicationDatabase>())
                    .DatabaseConnection.Table<ApplicationSettings>().ToListAsync();
                // A new composition root over the same folder reads the settings from the
                // database, so these asserts check what was stored and not the in-memory state.
                var saved = new TestApplicationCompositionRoot(program.Root.Folder).CreateAndConfigureResolver()
                    .Resolve<IApplicationSettingsService>().ApplicationSettings;
                Assert.Equal(PriceListView.List, saved.TabletModePriceListView);
                Assert.Equal(ProductsViewMode.WithoutImages, saved.ProductsViewMode);
                Assert.Equal(AppThemeEnum.Blue, saved.CurrentTheme);
                // The wizard must clear the first-start flag when it finishes.
                Assert.False(saved.IsFirstStart);
            }
        }
    }
}
