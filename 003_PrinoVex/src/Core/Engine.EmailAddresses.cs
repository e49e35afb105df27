/*
 * Builds the recipient lists for three groups (chairman, board and CWandM) from stored settings.
 * Each method first loads an enabled flag, and only when it is on does it add the group's default
 * address. The chairman and CWandM methods also append extra addresses from the database. When a
 * flag is off, the method returns an empty array.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        public async Task<string[]> GetChairmanEmailAddresses()
        {
            var to = new List<string>();

            // Only the exact value "1" enables the group. Any other value, including "0" or blank,
            // skips the default and the additional addresses alike.
            var enabled = await App.Engine.Database.LoadSetting("ChairmanDefaultEmailEnabled");
            if (enabled.Value == "1")
            {
                var setting = await App.Engine.Database.LoadSetting("ChairmanDefaultEmail");
                // A setting with an empty RowGuid or a blank value is skipped, so only non-blank
                // default addresses are added.
                if (setting.RowGuid != Guid.Empty)
                {
                    if (string.IsNullOrWhiteSpace(setting.Value) == false)
                    {
                        to.Add(setting.Value);
                    }
                }

                // Additional addresses go after the default without de-duplication, so an address
                // stored in both places is returned twice.
                var additionals = await App.Engine.Database.GetChairmanEmailAddresses();
                to.AddRange(additionals);
            }

            return to.ToArray();
        }

        public async Task<string[]> GetBoardEmailAddresses()
        {
            var to = new List<string>();

            var enabled = await App.Engine.Database.LoadSetting("BoardDefaultEmailEnabled");
            if (enabled.Value == "1")
            {
                // Board recipients come only from this default setting, because no additional
                // addresses are loaded for the board.
                var setting = await App.Engine.Database.LoadSetting("BoardDefaultEmail");
                if (setting.RowGuid != Guid.Empty)
                {
                    if (string.IsNullOrWhiteSpace(setting.Value) == false)
                    {
                        to.Add(setting.Value);
                    }
                }
            }

            return to.ToArray();
        }

        public async Task<string[]> GetCWandMEmailAddresses()
        {
            var to = new List<string>();

            var enabled = await App.Engine.Database.LoadSetting("CWandMDefaultEmailEnabled");
            if (enabled.Value == "1")
            {
                var setting = await App.Engine.Database.LoadSetting("CWandMDefaultEmail");
                if (setting.RowGuid != Guid.Empty)
                {
                    if (string.IsNullOrWhiteSpace(setting.Value) == false)
                    {
                        to.Add(setting.Value);
                    }
                }

                // As for the chairman, additional addresses are read only while the enabled flag
                // is "1".
                var additionals = await App.Engine.Database.GetCWandMEmailAddresses();
                to.AddRange(additionals);
            }

            return to.ToArray();
        }
    }
}
