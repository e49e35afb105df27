/*
 * Reads a fixed series of stored settings and applies each one to the shared App.Engine instance
 * and its database object. Each load is awaited before the next one starts. A value is applied
 * only when the returned setting has a non-empty RowGuid, so a setting that is not stored leaves
 * the engine's current value unchanged.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using System;
using System.Threading.Tasks;

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        public async Task Start()
        {
            Setting setting = await App.Engine.Database.LoadSetting("StandAloneMode");
            if (setting.RowGuid != Guid.Empty)
            {
                // Only the exact text "1" turns a flag on; any other stored text, such as "true",
                // turns it off.
                App.Engine.IsStandAloneMode = setting.Value == "1";
            }
            setting = await App.Engine.Database.LoadSetting("ReportRangeUsage");
            if (setting.RowGuid != Guid.Empty)
            {
                // int.Parse throws on text that is not an integer, which ends Start before any of
                // the later settings are applied.
                App.Engine.Database.ReportRangeUsage = int.Parse(setting.Value);
            }
            setting = await App.Engine.Database.LoadSetting("IsCanteen");
            if (setting.RowGuid != Guid.Empty)
            {
                App.Engine.SetAsCanteen(setting.Value == "1");
            }
            setting = await App.Engine.Database.LoadSetting("IsGunCageDisplay");
            if (setting.RowGuid != Guid.Empty)
            {
                App.Engine.SetAsGunCageDisplay(setting.Value == "1");
            }
            setting = await App.Engine.Database.LoadSetting("IsWorkstation");
            if (setting.RowGuid != Guid.Empty)
            {
                App.Engine.SetAsWorkstation(setting.Value == "1");
            }
            setting = await App.Engine.Database.LoadSetting("IdleHideTime");
            if (setting.RowGuid != Guid.Empty)
            {
                App.Engine.IdleTimeOut = setting.Value.ToInt();
            }
            setting = await App.Engine.Database.LoadSetting("IsGunCage");
            if (setting.RowGuid != Guid.Empty)
            {
                App.Engine.SetAsGunCage(setting.Value == "1");
            }
            setting = await App.Engine.Database.LoadSetting("IsAttendanceKiosk");
            if (setting.RowGuid != Guid.Empty)
            {
                App.Engine.SetAsAttendanceKiosk(setting.Value == "1");
            }
            setting = await App.Engine.Database.LoadSetting("ShowUserTags");
            if (setting.RowGuid != Guid.Empty)
            {
                // Like StandAloneMode, this flag is assigned directly rather than through a SetAs
                // method.
                App.Engine.ShowUserTags = setting.Value == "1";
            }
        }
    }
}
