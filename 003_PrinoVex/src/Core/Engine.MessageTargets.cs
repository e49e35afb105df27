using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Database.Models;

namespace PrinoVex.Core
{
    /// <summary>
    /// Provides functionality related to database settings and notification email addresses for various administrative scenarios.
    /// </summary>
    /// <remarks>The Engine class encapsulates operations for retrieving notification email addresses from
    /// application settings, such as for members admin, chairman and webmaster functions. Only non-empty email
    /// addresses are returned.</remarks>
    internal partial class Engine
    {
        /// <summary>
        /// Retrieves the email address configured for default notifications intended for members administrators.
        /// </summary>
        /// <remarks>This method first checks the enabled flag in the application's settings. Only when it is enabled
        /// is the default email address loaded; it is included when the setting exists and its value is not empty
        /// or whitespace.</remarks>
        /// <returns>An array of email addresses that are enabled for default members admin notifications. The array is empty if no
        /// addresses are configured or enabled.</returns>
        internal async Task<string[]> GetDefaultMessageTargetForMembersAdmin()
        {
            List<string> result = [];

            Setting settingEnabled = await App.Engine.Database.LoadSetting("MembersAdminDefaultEmailEnabled");

            // Only the exact string "1" switches the setting on; any other value, including null
            // or " 1", counts as off.
            if ("1" == settingEnabled.Value)
            {
                // e-mail adres vanuit instellingenscherm
                Setting settingEmail = await App.Engine.Database.LoadSetting("MembersAdminDefaultEmail");

                // A setting whose RowGuid is empty is treated as not stored, so its value is
                // ignored even when it is non-blank.
                if (Guid.Empty != settingEmail.RowGuid &&
                    !string.IsNullOrWhiteSpace(settingEmail.Value))
                {
                    result.Add(settingEmail.Value);
                }
            }

            // Unlike the other roles there is no fallback to member records, so when the setting
            // is off the result is always empty.
            return [.. result];
        }

        /// <summary>
        /// Retrieves the message targets for the chairman.
        /// </summary>
        /// <remarks>When the default chairman email address is enabled in the application's settings, that address
        /// is used. Otherwise the chairman email addresses stored in the database are used.</remarks>
        /// <returns>An array of email addresses for the chairman; possibly empty.</returns>
        internal async Task<string[]> GetDefaultMessageTargetForChairman()
        {
            List<string> result = [];

            Setting settingEnabled = await App.Engine.Database.LoadSetting("ChairmanDefaultEmailEnabled");

            // Only the exact string "1" counts as enabled. When enabled, the member records are
            // never consulted, even if the configured address turns out blank.
            if ("1" == settingEnabled.Value)
            {
                // e-mail adres vanuit instellingenscherm
                Setting settingEmail = await App.Engine.Database.LoadSetting("ChairmanDefaultEmail");

                if (Guid.Empty != settingEmail.RowGuid &&
                    !string.IsNullOrWhiteSpace(settingEmail.Value))
                {
                    // Surrounding whitespace is stripped here; the blank check above already
                    // ensures the trimmed value is non-empty.
                    result.Add(settingEmail.Value.Trim());
                }
            }
            else
            {
                // These addresses are added as returned, without the trimming or blank filtering
                // applied to the configured address.
                result.AddRange(await App.Engine.Database.GetChairmanEmailAddresses());
            }

            return [.. result];
        }

        /// <summary>
        /// Retrieves the message targets for webmaster email notifications.
        /// </summary>
        /// <remarks>When the default webmaster email address is enabled in the application's settings, that address
        /// is used. Otherwise the email addresses of the secretaries are used.</remarks>
        /// <returns>An array of email addresses that should receive the webmaster messages. The array is
        /// empty if no addresses are configured.</returns>
        internal async Task<string[]> GetDefaultMessageTargetForWebmaster()
        {
            List<string> result = [];

            Setting settingEnabled = await App.Engine.Database.LoadSetting("WebmasterDefaultEmailEnabled");

            // The same rule applies here: an enabled flag with a missing or blank address gives an
            // empty result, not the fallback.
            if ("1" == settingEnabled.Value)
            {
                // e-mail adres vanuit instellingenscherm
                Setting settingEmail = await App.Engine.Database.LoadSetting("WebmasterDefaultEmail");

                if (Guid.Empty != settingEmail.RowGuid &&
                    !string.IsNullOrWhiteSpace(settingEmail.Value))
                {
                    // The address is trimmed, so a value like " x@y " from the settings screen
                    // becomes "x@y".
                    result.Add(settingEmail.Value.Trim());
                }
            }
            else
            {
                // e-mail adres van secretaresses ophalen
                result.AddRange(await App.Engine.Database.GetSecretaryEmailAddresses());
            }

            return [.. result];
        }
    }
}
