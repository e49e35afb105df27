/*
 * Fetches a delta of shooter data changed since a given timestamp and writes each kind of record
 * through the inherited save helpers in a fixed order. SyncDataFromServer builds the request URL,
 * sends it, and passes any non-null reply to SaveShooterData. That method writes lookup lists
 * first (statuses, calibers, categories, ammunition), then history, member categories, targets,
 * roles, weapons with their handouts, canteen data, introducees, cards, results and settings. A
 * separate helper posts one request per member change entry.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using EASendMail;
using Newtonsoft.Json;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using JsonSerializerSettings = Newtonsoft.Json.JsonSerializerSettings;

namespace PrinoVex.Communication;

internal class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Sends one POST with an empty body per entry, with the entry's reservation ID in the path.
    /// The status code only goes to debug output, so a failed request neither stops the loop nor
    /// reaches the caller.
    /// </summary>
    private async Task SaveMemberChanges(List<MemberChangedDateResponse> memberChanges)
    {
        var client = new HttpClient();

        foreach (var row in memberChanges)
        {
            var response =
                await client.PostAsync(
                    $"http://192.168.178.166:44444/v9/member/request/{row.MemberIdReservation}/PUPIL", null);

            Debug.WriteLine("Response code: " + response.StatusCode);
        }
    }

    /// <summary>
    /// The `new` modifier hides the base method of the same name, so a call made through a
    /// base-typed reference runs the base version, not this one.
    /// </summary>
    new private async Task SaveShooterData(ShooterDataResponseList shooterData, bool customFlow)
    {
        if (shooterData is null)
        {
            return;
        }

        Debug.WriteLine("SaveShooterData");
        foreach (var attendanceStatusType in shooterData.AttendanceStatusTypes)
            await SaveAttendanceStatusType(attendanceStatusType);

        foreach (var caliber in shooterData.Calibers)
        {
            await SaveCaliber(caliber);
        }

        foreach (var caliberType in shooterData.CaliberTypes)
        {
            await SaveCaliberType(caliberType);
        }

        foreach (var categoryType in shooterData.AmmunitionCaliberCategories)
        {
            await SaveCalibersCategory(categoryType);
        }

        foreach (var ammunition in shooterData.Ammunition)
        {
            await SaveAmmunition(ammunition);
        }

        // Attendance entries already found locally by Id are skipped. The first save that reports
        // failure returns from the whole method, so no later list (member categories, targets,
        // weapons, settings and the rest) is written in that run.
        foreach (var row in shooterData.History)
        {
            foreach (var historyRow in row.SalesDataHistory)
            {
                await SaveSalesDataHistory(historyRow);
            }

            foreach (var history in row.AttendanceHistory)
            {
                var response = await GetHistoryAttendanceById(history.Id);

                if (response is not null)
                    continue;

                var request = await History(history);
                if (request.Success == false)
                {
                    return;
                }
            }
        }

        foreach (var memberCategory in shooterData.MemberCategories)
            await SaveMemberCategory(memberCategory);

        foreach (var target in shooterData.Targets)
            await SaveTarget(target);

        foreach (var userRoles in shooterData.UserRoles)
        foreach (var userRole in userRoles.UserRoles)
            await SaveUserRole(userRole);

        //Waepons
        foreach (var weaponCategory in shooterData.WeaponCategories)
            await SaveWeaponCategory(weaponCategory);

        foreach (var weaponType in shooterData.WeaponTypes)
            await SaveWeaponType(weaponType);

        foreach (var tagType in shooterData.TagTypes)
            await SaveUserTagType(tagType);

        foreach (var tag in shooterData.Tags)
            await SaveUserTag(tag);

        // A weapon whose local save fails is skipped. Its handouts are not processed, but the loop
        // moves on to the next weapon.
        foreach (var weapon in shooterData.Weapons)
        {
            var weaponResponse = await SaveWeapon(weapon);
            if (weaponResponse.Success == false)
            {
                Debug.WriteLine("Weapon save failed for ID: " + weapon.Id);
                continue;
            }

            // The comparison is true only for an explicit false value. In that case the weapon
            // takes the Id returned by the local save, and that Id is sent on through
            // SaveWeaponIdCorrections.
            if ((bool?)weapon.HistoryDownloaded == false)
            {
                weapon.Id = weaponResponse.Id;
                Debug.WriteLine("Sending weapon " + weaponResponse.Id + " to the server");
                var weaponIdResponse = await SaveWeaponIdCorrections(weaponResponse);
                Debug.WriteLine("save weapon response " + weaponIdResponse.WeaponId);
            }

            foreach (var history in weapon.Handouts)
            {
                // When the weapon's history is not yet downloaded, every handout is skipped.
                // Otherwise only handouts not marked Downloaded are sent.
                if (history.Downloaded || (bool?)weapon.HistoryDownloaded == false)
                {
                    continue;
                }

                var response = await SaveWeaponHandoutHistoryToServer.Save(history);

                // A null server reply or a failed local save stops this weapon's remaining
                // handouts only; the outer loop continues with the next weapon.
                if (response is null)
                    break;

                var request = await SaveWeaponHandoutHistory(history);
                if (request.Success == false)
                {
                    break;
                }
            }
        }

        foreach (var setting in shooterData.CanteenCategories)
            await SaveCanteenCategory(setting);

        foreach (var canteenItems in shooterData.CanteenItems)
            await SaveCanteenItem(canteenItems);

        foreach (var introducee in shooterData.Introducees)
            await SaveIntroducee(introducee);

        foreach (var setting in shooterData.SytarexTypes)
            await SaveSYTAREXType(setting);

        foreach (var setting in shooterData.SytarexCards)
            await SaveSYTAREXCard(setting);

        foreach (var setting in shooterData.SytarexResults)
            await SaveSytarexResult(setting);

        foreach (var setting in shooterData.Settings)
        {
            await SaveSetting(setting);
        }

        foreach (var setting in shooterData.UserSettings)
        {
            await SaveUserSetting(setting);
        }
    }

    protected async Task SyncDataFromServer(long lastUpdated)
    {
        Debug.WriteLine($"Delta update from server for timestamp: {lastUpdated}");

        // The timestamp is appended as a decimal string, so a lastUpdated of 12345 ends the URL
        // with "shootersdatav2/12345".
        var url = MemberService.memberUrl + "shootersdatav2/" + lastUpdated.ToString();

        var request = new RetrieveShooterDataFromServerRequest(url, 0, false);
        var response = await request.SendRequest<ShooterDataResponseList>();

        // A null response ends the sync quietly, with no exception and nothing saved.
        if (response is null)
            return;

        await SaveShooterData(response.Data, false);
    }
}
