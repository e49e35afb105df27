/*
 * Collects email addresses for treasurers and secretaries. Each method may first add a default
 * address from settings, but only when its enabled flag is exactly "1". It then appends the
 * addresses the database returns for that role. When the default is present, it is always first in
 * the array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using PrinoVex.Database.Models;

using EASendMail;

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        public async Task<string[]> GetTreasurerEmailAddresses()
        {
            var lst = new List<string>();

            // Any flag value other than "1" leaves the default address out.
            if ((await App.Engine.Database.LoadSetting("TreasurerDefaultEmailEnabled")).Value == "1")
            {
                var item = await App.Engine.Database.LoadSetting("TreasurerDefaultEmail");
                // An empty RowGuid marks a missing setting row. A blank value is also skipped.
                if (item.RowGuid != Guid.Empty && !string.IsNullOrWhiteSpace(item.Value))
                {
                    lst.Add(item.Value);
                }
            }

            lst.AddRange(await App.Engine.Database.GetTreasurerEmailAddresses());

            return lst.ToArray();
        }

        public async Task<string[]> GetSecretaryEmailAddresses()
        {
            var lst = new List<string>();

            if ((await App.Engine.Database.LoadSetting("SecretaryDefaultEmailEnabled")).Value == "1")
            {
                var item = await App.Engine.Database.LoadSetting("SecretaryDefaultEmail");
                if (item.RowGuid != Guid.Empty)
                {
                    lst.Add(item.Value);
                }
            }

            lst.AddRange(await App.Engine.Database.GetSecretaryEmailAddresses());

            return lst.ToArray();
        }
    }
}
