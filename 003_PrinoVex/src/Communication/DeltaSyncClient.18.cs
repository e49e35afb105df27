/*
 * Runs the weapon-type step of a delta sync over an already open TCP stream. GetWeaponTypesDelta
 * first flags records deleted according to local history and passes each locally changed record to
 * GetIsTypeDef. It then requests the server's delta, parses the reply, and for each remote record
 * either passes the matching local caliber to GetIsTypeDef or queues the remote record for local
 * storage. GetEntireWeaponTypesDelta writes that queue into the local database, matching records
 * to local calibers by CaliberType. The date the server reports is then stored as the new
 * last-changed mark for weapon types.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Database.ViewModels;
using PrinoVex.Enums;
using System.Net.Sockets;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Requires a non-null server last-changed list, because the null-forgiving access below
    /// dereferences it directly; the method returns true whenever it finishes, and exceptions from
    /// the database or network propagate to the caller.
    /// </summary>
    private async Task<bool> GetWeaponTypesDelta(LastChanged myLastChanged, List<MemberChangedDateResponse>? _serverWeaponTypesLastChanged, TcpClient tcpClient, NetworkStream stream)
    {
        uint i = 0;
        // Stays at MinValue if the reply carries no date field, and that MinValue is then what
        // gets stored as the last-changed mark.
        DateTime lastChangedServerDate = DateTime.MinValue;
        var response = string.Empty;
        int weaponTypesLocal_To_Remote_SyncCount = 0, weaponTypesRemote_To_Local_SyncCount = 0;
        // Collects remote records that should be written locally; it is filled while parsing the
        // reply and consumed by GetEntireWeaponTypesDelta.
        List<WeaponTypes> remoteWeaponTypes = [];

        // local only
        var weaponTypes_Local = await App.Database.GetWeaponTypesByThresHoldDate(myLastChanged.WeaponTypes, 1);
        // Keeps only the server entries for this table, so a local record id can be checked
        // against what the server already knows.
        var weaponTypes_Server = _serverWeaponTypesLastChanged!.Where(p => p.TableName == nameof(WeaponTypes)).Select(a => a).ToList();

        //set Local Record IsDeleted = 1 if present in History
        var weaponTypes_Histories = await App.Database.GetWeaponTypeHistoriesByThresHoldDate(myLastChanged.WeaponTypes, 0);
        // Each history entry since the threshold date flags the matching local record as deleted
        // and counts as an outgoing change.
        foreach (var weaponTypes_History in weaponTypes_Histories)
        {
            await App.Database.ChangeWeaponTypesIsDeletedValue(weaponTypes_History.WeaponTypesID, true);
            weaponTypesLocal_To_Remote_SyncCount++;

        }
        //exists local but not on cloud
        foreach (var item in weaponTypes_Local)
        {
            // The count rises only when the server has no entry with this record id, but the
            // record is passed to GetIsTypeDef either way.
            var status = weaponTypes_Server.Where(p => p.RecordId == item.ID).ToList();
            if (status.Count == 0)
            {
                weaponTypesLocal_To_Remote_SyncCount++;
            }

            //push to cloud
            await GetIsTypeDef(item);
        }

        // The request carries an empty payload after the pipe; the reply holds records separated
        // by "<#>", each made of fields separated by "<|>".
        response = await Send_TcpPacket($"{nameof(this.ServerRequest.RequestWeaponTypesDelta)}|{string.Empty}", tcpClient, stream);
        var item_list = response.Split("<#>");

        foreach (var record in item_list)
        {
            var item_array = record.Split("<|>");
            // A field's position decides its meaning, because i is compared with enum values cast
            // to uint; for example, the record "x<|>y" gives fields at positions 0 and 1, and a
            // record with a single field is skipped by the length check.
            for (i = 0; i < item_array.Length; i++)
            {
                if (item_array.Length > 1)
                {
                    string value = item_array[(int)i];
                    switch (i)
                    {
                        case (uint)EnumTypes.Response_GetWeaponTypes:
                            {
                                // Dates inside the JSON are read through LocalDateTimeConverter
                                // rather than the default DateTime handling.
                                var options = new System.Text.Json.JsonSerializerOptions
                                {
                                    Converters =
                                    {
                                        new LocalDateTimeConverter()
                                    }
                                };
                                var _remoteWeaponTypes = System.Text.Json.JsonSerializer.Deserialize<List<WeaponTypes>>(value, options);
                                if ((_remoteWeaponTypes is not null) && (_remoteWeaponTypes.Count > 0))
                                {
                                    //sync Caliber
                                    var localCaliber = new List<Caliber>();
                                    // A remote record whose CaliberType has no local caliber is
                                    // queued for a local insert, while a matched local caliber
                                    // goes on to the date comparison below; a null entry is looked
                                    // up with an empty string.
                                    foreach (var remoteCaliber in _remoteWeaponTypes)
                                    {
                                        var foundCaliber = await App.Database.GetCaliberByCaliberType(remoteCaliber?.CaliberType ?? string.Empty);
                                        if (foundCaliber != null)
                                            localCaliber.Add(foundCaliber);
                                        else if (remoteCaliber != null)
                                            remoteWeaponTypes.Add(remoteCaliber);
                                    }
                                    foreach (var weaponCategory in localCaliber)
                                    {
                                        if (_remoteWeaponTypes.Count((p => p.CaliberType == weaponCategory.CaliberType)) == 0)
                                        {
                                            if (weaponCategory != null)
                                            {
                                                var status = _serverWeaponTypesLastChanged!.Where(a => a.RecordId == weaponCategory.ID).Select(p => p.RecordId == weaponCategory.ID).ToList();
                                                if (status.Count == 0)
                                                {
                                                    weaponTypesLocal_To_Remote_SyncCount++;
                                                }

                                                //push to cloud
                                                await GetIsTypeDef(weaponCategory);
                                            }
                                        }
                                        else
                                        {
                                            var caliber_Remote = _remoteWeaponTypes.Where(p => p.CaliberType == weaponCategory.CaliberType).FirstOrDefault();
                                            if (caliber_Remote != null)
                                            {
                                                // The newer side wins, and ties go to the local
                                                // side: a local 10:05 against a remote 10:00 is
                                                // pushed, while a local 10:00 against a remote 10:05
                                                // queues the remote record.
                                                if (weaponCategory.Updated_ON >= DateModule.ToDateTime(caliber_Remote.LastChangedDate))
                                                { //push to cloud

                                                    var responseData = await GetIsTypeDef(weaponCategory);

                                                    //push to cloud
                                                    if (responseData != null)
                                                    {
                                                        // A push counts only when the returned XDate is not
                                                        // earlier than the remote date; a null result is
                                                        // counted as well.
                                                        if (DateModule.ToDateTime(caliber_Remote.LastChangedDate) <= responseData.XDate)
                                                        {
                                                            weaponTypesLocal_To_Remote_SyncCount++;
                                                        }
                                                    }
                                                    else
                                                        weaponTypesLocal_To_Remote_SyncCount++;
                                                }
                                                else if (weaponCategory.Updated_ON <= DateModule.ToDateTime(caliber_Remote.LastChangedDate))
                                                {
                                                    //get from cloud
                                                    remoteWeaponTypes.Add(caliber_Remote);

                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        case (uint)EnumTypes.Response_GetDateTime:
                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                // This date becomes the next threshold. A blank value falls back
                                // to ServerDate from the authentication data, which must then be
                                // non-null.
                                lastChangedServerDate = DateModule.ToDateTime(value);
                            }
                            else lastChangedServerDate = DateModule.ToDateTime(App.GetAuthenticateData!.ServerDate);
                            break;

                    }
                }
            }
        }

        weaponTypesRemote_To_Local_SyncCount = await GetEntireWeaponTypesDelta(remoteWeaponTypes);

        // The stored date is updated only after the queued remote records have been applied.
        await App.Database.ChangeLastChangedDateValue(nameof(myLastChanged.WeaponTypes), true, DateTime.MinValue, lastChangedServerDate);

        return await Task.FromResult(true);
    }

    /// <summary>
    /// Writes the queued remote records into the local database and returns how many it counted;
    /// null input returns 0.
    /// </summary>
    private async Task<int> GetEntireWeaponTypesDelta(IEnumerable<WeaponTypes>? _remoteWeaponTypes)
    {

        int WeaponTypes_SyncCount = 0;

        if (_remoteWeaponTypes is null)
            return WeaponTypes_SyncCount;

        //get from cloud
        foreach (var remoteCaliber in _remoteWeaponTypes.ToList())
        {

            var localCaliber = new List<Caliber>();
            // The lookup yields at most one caliber, so localCaliber holds either zero or one
            // entry.
            var foundCaliber = await App.Database.GetCaliberByCaliberType(remoteCaliber.CaliberType);
            if (foundCaliber != null)
                localCaliber.Add(foundCaliber);

            if (localCaliber.Count == 0)
            {
                //add
                var caliberid = localCaliber.FirstOrDefault()?.ID ?? 0;
                remoteCaliber.CaliberID = caliberid;

                var ret = await App.Database.SaveCaliberTypes(remoteCaliber);
                if (ret.DataValue != null)
                {
                    WeaponTypes_SyncCount++;
                }
            }
            else
            {
                foreach (var item in localCaliber)
                {
                    if (remoteCaliber.CaliberType == item.CaliberType)
                    {
                        // A local record is overwritten only when the remote date is strictly
                        // newer, so equal timestamps leave it unchanged; the save counts whatever
                        // its result.
                        if (item.Updated_ON < DateModule.ToDateTime(remoteCaliber.LastChangedDate))
                        {
                            var ret = await App.Database.SaveCaliberTypes(remoteCaliber);
                            WeaponTypes_SyncCount++;
                        }
                    }
                }
            }
        }
        return WeaponTypes_SyncCount;
    }

}
