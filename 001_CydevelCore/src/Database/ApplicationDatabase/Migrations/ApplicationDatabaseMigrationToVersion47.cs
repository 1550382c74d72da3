using System;
using System.Linq;
using Database.Mobile.Sqlite;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Schema step to version 47. The chain goes from 36 straight to 47, so this step brings the
    /// settings from the V36 layout to V45, moves the fiscal flags into them, and brings the
    /// accounts from the V30 layout to V38.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion47 : ApplicationDatabaseMigrationBase
    {
        public ApplicationDatabaseMigrationToVersion47(ApplicationDatabaseMigrationToVersion36 migrationToVersion36)
            : base(migrationToVersion36)
        {
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            // The fiscal flags are read before their table is dropped below. With no saved row
            // they take the values a new install gets: no receipt printing, scanner on.
            var fiscalSettings = database.Table<V18Entities.FiscalSettings>().FirstOrDefault();

            // The settings that came after version 36 start off, empty or at their first member;
            // the soft keyboard stays off, as existing installs had none.
            database.ConvertTableEntity<V36Entities.ApplicationSettings, V45Entities.ApplicationSettings>((old, @new) =>
            {
                @new.OfferReferralOn = false;
                @new.SigmaWasChecked = false;
                @new.SberbankPaymentOn = false;
                @new.SberbankSettingsSerialized = string.Empty;
                @new.PriceListAreaWidth = V41Entities.PriceListAreaWidth.Medium;
                @new.ScaleOn = false;
                @new.SoftKeyboardOn = false;
                @new.CheckPrintingEnabled = fiscalSettings?.CheckPrintingEnabled ?? false;
                @new.BarcodeScannerEnabled = fiscalSettings?.BarcodeScannerEnabled ?? true;
                // No FFD version was chosen before, so it is left to Auto.
                @new.FfdVersion = V45Entities.FfdVersion.Auto;
            });

            database.DropTable<V18Entities.FiscalSettings>();

            // The V38 user renames most of the V30 user's fields, so the user is rebuilt by hand.
            // The partner keeps its JSON keys and is carried over by the conversion itself.
            database.ConvertTableEntity<V30Entities.Account, V38Entities.Account>((old, @new) =>
            {
                @new.User = old.User == null
                    ? null
                    : new V38Entities.User
                    {
                        Id = old.User.UserServerId,
                        Name = old.User.UserName,
                        Role = old.User.Role,
                        PartnerId = old.User.PartnerServerId,
                        AvatarUrl = old.User.AvatarURL,
                        TimeDifference = TimeSpan.FromTicks(old.User.UtcOffsetTicks),
                        ChangePriceAbility = old.User.ChangePriceAbility,
                        Outlets = old.User.Outlets,
                        IsBlocked = false,
                        FiscalName = null
                    };
            });
        }
    }
}
