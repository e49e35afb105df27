/*
 * Brings the local database up to date with changes since a given time. SynchMemberChanged runs
 * first, then GetChangedData returns a batch of entity lists, which are written one list at a time
 * through App.Database or ClassRepository. A failed change request is answered with a full sync
 * instead of a partial merge. Most lists merge through AddIfNewer and then take the local Id of a
 * record that already exists. Weapons are inserted before handout history so that handouts can be
 * pointed at the local weapon keys.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Pages;
using PrinoVex.Wifi;
using Microsoft.Maui.Networking;
using System.Security.Cryptography;
using Attendance = PrinoVex.Database.Models.Attendance;

namespace PrinoVex.Communication;

/// <summary>
/// Implements IClient on top of SyncClient and holds no fields of its own; all state lives in the
/// database and in the downloaded batch.
/// </summary>
class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Returns true when the batch was applied or a full sync was requested, and false when an
    /// exception escapes while applying the batch. lastSynch is passed unchanged to GetChangedData.
    /// </summary>
    public async Task<bool> SynchData(DateTime lastSynch)
    {
        BrivevioLog.SendWarning("Writing to Database", "Start");
        try
        {
             // A failure here is only logged, so an error in the member sync never stops the
             // change download below.
             await SynchMemberChanged();
        }
        catch (Exception ex)
        {
            BrivevioLog.SendException(ex, "Er is een error bij het ophalen van de gewijzigde data");
        }

        var result = await GetChangedData(lastSynch);

        // On an unsuccessful result nothing from the batch is applied. GetFullSynch is awaited,
        // and the method reports true without inspecting its outcome.
        if (!result.IsSucces)
        {
            BrivevioLog.SendWarning("Er is een error bij het ophalen van de data, vraag een volledige sync op");
            await GetFullSynch();
            return true;
        }

        try
        {

            // Paired with the timestamp logged after the last list, so the log shows how long the
            // apply phase took.
            BrivevioLog.SendMessage(DateTime.Now.ToLongTimeString());


            // A null list is treated as empty. When AddIfNewer reports that the incoming record is
            // not newer, the incoming object takes the Id of the first matching local record, so
            // objects in result carry local keys afterwards. The same pattern repeats for most
            // lists below.
            foreach (var item in result.Caliber ?? [])
            {
                var existingRecords = await App.Database.AddIfNewer(item);
                if (existingRecords.IsNewer == false)
                    item.Id = existingRecords.ExistingRecords.FirstOrDefault().Id;
            }

            foreach (var item in result.CaliberType ?? [])
            {
                var existingRecords = await App.Database.AddIfNewer(item);
                if (existingRecords.IsNewer == false)
                    item.Id = existingRecords.ExistingRecords.FirstOrDefault().Id;
            }

            foreach (var item in result.AmmunitionCategories ?? [])
            {
                var existingRecords = await App.Database.AddIfNewer(item);
                if (existingRecords.IsNewer == false)
                    item.Id = existingRecords.ExistingRecords.FirstOrDefault().Id;
            }

            foreach (var item in result.Ammunition ?? [])
            {
                var existingRecords = await App.Database.AddIfNewer(item);
                if (existingRecords.IsNewer == false)
                    item.Id = existingRecords.ExistingRecords.FirstOrDefault().Id;
            }

            // Wallet and sales history go through plain Add with no newer-than check, so each
            // incoming entry is inserted as given.
            foreach (var item in result.WalletTransactionHistory ?? [])
            {
                await App.Database.Add(item);
            }

            foreach (var item in result.SalesDataHistory ?? [])
            {
                await App.Database.Add(item);
            }

            foreach (var item in result.AttendanceHistory ?? [])
            {
                var existingRecords = await App.Database.AddIfNewer(item);
                if (existingRecords.IsNewer == false)
                    item.Id = existingRecords.ExistingRecords.FirstOrDefault().Id;
            }

            foreach (var item in result.AttendanceStatusType ?? [])
            {
                var existingRecords = await App.Database.AddIfNewer(item);
                if (existingRecords.IsNewer == false)
                    item.Id = existingRecords.ExistingRecords.FirstOrDefault().Id;
            }

            foreach (var item in result.MemberCategory ?? [])
            {
                var existingRecords = await App.Database.AddIfNewer(item);
                if (existingRecords.IsNewer == false)
                    item.Id = existingRecords.ExistingRecords.FirstOrDefault().Id;
            }

            foreach (var item in result.Target ?? [])
            {
                var existingRecords = await App.Database.AddIfNewer(item);
                if (existingRecords.IsNewer == false)
                    item.Id = existingRecords.ExistingRecords.FirstOrDefault().Id;
            }

            foreach (var item in result.UserRoles ?? [])
            {
                var existingRecords = await App.Database.AddIfNewer(item);
                if (existingRecords.IsNewer == false)
                    item.Id = existingRecords.ExistingRecords.FirstOrDefault().Id;
            }

            foreach (var item in result.WeaponCategory ?? [])
            {
                var existingRecords = await App.Database.AddIfNewer(item);
                if (existingRecords.IsNewer == false)
                    item.Id = existingRecords.ExistingRecords.FirstOrDefault().Id;
            }

            foreach (var item in result.WeaponType ?? [])
            {
                var existingRecords = await App.Database.AddIfNewer(item);
                if (existingRecords.IsNewer == false)
                    item.Id = existingRecords.ExistingRecords.FirstOrDefault().Id;
            }

            foreach (var item in result.UserTagType ?? [])
            {
                var existingRecords = await App.Database.AddIfNewer(item);
                if (existingRecords.IsNewer == false)
                    item.Id = existingRecords.ExistingRecords.FirstOrDefault().Id;
            }

            foreach (var item in result.UserTag ?? [])
            {
                var existingRecords = await App.Database.AddIfNewer(item);
                if (existingRecords.IsNewer == false)
                    item.Id = existingRecords.ExistingRecords.FirstOrDefault().Id;
            }

            // Weapons are copied into a separate list before the loop below changes their Ids.
            List<Weapons> weapons = new();
            foreach (var item in result.Weapon ?? new List<Weapons>() )
            {
                weapons.Add(item);
            }
            foreach (var item in weapons)
            {
                // The lookup uses the server Id, and a weapon already present under that Id is
                // left unchanged.
                var weapon = await App.Database.GetWeapon(item.Id);
                if (weapon == null)
                {
                    var serverWeaponId = item.Id;
                    // Resetting Id to 0 lets SaveWeapon assign a new local key; the server key is
                    // saved first for the remap below.
                    item.Id = 0;
                    var resultId = await ClassRepository.SaveWeapon(item, false);
                    // Rewrites handouts that point at the server key so they point at the new
                    // local key. For example, server weapon 42 saved locally as 7 changes every
                    // handout in the batch with WeaponId 42 to 7. This is why the weapon block
                    // runs before the handout loop.
                    result.WeaponHandoutHistory?.Where(a => a.WeaponId == serverWeaponId).ForEach(a => a.WeaponId = resultId.WeaponId);
                }
                    
            }

            foreach (var item in result.CanteenItem ?? [])
            {
                var existingRecords = await App.Database.AddIfNewer(item);
                if (existingRecords.IsNewer == false)
                    item.Id = existingRecords.ExistingRecords.FirstOrDefault().Id;
            }

            // Handouts are saved through ClassRepository after the weapon remap, so they refer to
            // local weapon keys; the returned value is not used.
            foreach (var item in result.WeaponHandoutHistory ?? [])
            {
                var existingRecords = await ClassRepository.SaveWeaponHandoutHistory(item, false); ;
            }

            // Introducee entries are merged but, unlike the other AddIfNewer lists, keep their
            // incoming Id.
            foreach (var item in result.IntroduceeRegister ?? [])
            {
                await App.Database.AddIfNewer(item);
            }

            foreach (var item in result.SytarexTypes ?? [])
            {
                var existingRecords = await App.Database.AddIfNewer(item);
                if (existingRecords.IsNewer == false)
                    item.Id = existingRecords.ExistingRecords.FirstOrDefault().Id;
            }

            foreach (var item in result.SytarexCards ?? [])
            {
                var existingRecords = await App.Database.AddIfNewer(item);
                if (existingRecords.IsNewer == false)
                    item.Id = existingRecords.ExistingRecords.FirstOrDefault().Id;
            }

            foreach (var item in result.SytarexResults ?? [])
            {
                var existingRecords = await App.Database.AddIfNewer(item);
                if (existingRecords.IsNewer == false)
                    item.Id = existingRecords.ExistingRecords.FirstOrDefault().Id;
            }

            foreach (var item in result.Settings ?? [])
            {
                var existingRecords = await App.Database.AddIfNewer(item);
                if (existingRecords.IsNewer == false)
                    item.Id = existingRecords.ExistingRecords.FirstOrDefault().Id;
            }

            foreach (var item in result.UserSettings ?? [])
            {
                var existingRecords = await App.Database.AddIfNewer(item);
                if (existingRecords.IsNewer == false)
                    item.Id = existingRecords.ExistingRecords.FirstOrDefault().Id;
            }

            // The second timestamp closes the apply phase.
            BrivevioLog.SendMessage(DateTime.Now.ToLongTimeString());

            return true;

        }
        catch (Exception ex)
        {
            // Any exception skips the remaining lists, and the method returns false.
            BrivevioLog.SendException(ex);
            return false;
        }
    }
}
