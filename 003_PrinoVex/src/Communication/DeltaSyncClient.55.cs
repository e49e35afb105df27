/*
 * Brings this device's in-memory tables in line with data received from a sync peer, and pushes
 * locally newer member records outward. Each Response_ handler reads the JSON in the inherited
 * response.Data, turns a JSON null into an empty list, and reconciles one shared static list
 * against it. In the handlers that loop over a ToList() copy, local entries whose Id is missing
 * from the payload are dropped first, and then incoming entries are added.
 * Response_GetMemberChangedDates only logs the received dates and starts SendChangedDates, which
 * asks the server about each local member and forwards the newer ones to a client endpoint. Every
 * handler returns (0, 0).
 */
using System.Net.Sockets;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Statics;
using PrinoVex.Statics.Classes;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

/// <summary>
/// Deze class wordt gebruikt om de meesters database te synchroniseren met de database van de slaaf!
/// Deze class wordt gebruikt om ALLE DATA. Van de tabellen binnen te halen die zijn gewijzigd sinds een bepaalde ChangedDate. 
/// </summary>
class DeltaSyncClient : SyncClient, IClient
{
    #region Meesters

    /// <summary>
    /// Deze functie wordt gebruikt om informatie te krijgen! De client vraag dit op.
    /// De antwoorden zijn elke response op UdpSyncClient.CheckForMemberDelta();
    /// </summary>
    (int gelukt, int faalt) Response_GetMemberChangedDates()
    {
        // word uit gevoerd wanneer het systeem de memberdelta vergelijkt
        var changedDates = JsonConvert.DeserializeObject<List<MemberChangedDateResponse>>(response.Data) ?? [];
        
        // The payload is a JSON array of Id/ChangedDate pairs, and a JSON null gives an empty
        // list, so the logging loop below then prints nothing.
        ConsoleSystem.WriteLine("We ontvangen nu de changedDates van DeltaSyncServer.SendChangedDates");
        foreach (var changedDate in changedDates)
        {
            // The received dates are only logged here. They are not compared or stored, and
            // SendChangedDates works from the local database instead.
            ConsoleSystem.WriteLine($"DataInbound/ID: {changedDate.Id} ChangedDate: {changedDate.ChangedDate}");
        }

        ConsoleSystem.WriteLine("SendChangedDates");
        // Starts the per-member newer-record check and the forwarding that SendChangedDates
        // performs.
        SendChangedDates();

        // The (gelukt, faalt) tuple comes back as (0, 0) whatever was received or sent.
        return (0, 0);
    }
    
    /// <summary>
    /// Deze functie verstuurd deze object is de remoteData als dit valse is is de data nieuwer en
    /// moet deze gestuurd worden naar de Slaven database.
    /// </summary>
    private async Task SendChangedDates()
    {
        // Collects the local members the server reports as newer. At the end they are serialized
        // and sent as one JSON array, which is "[]" when none qualify.
        var membersToSend = new List<MemberChangedDateResponse>();
        
        // Loads every member from the local database. Each one costs a separate request below, so
        // the work grows with the member count.
        var members = await Database.GetMembers();
        ConsoleSystem.WriteLine($"Ik zie nu dat {members.Count} leden. Deze nu door controleren of er foutieve aanwezig zijn.");
        
        foreach (var member in members)
        {
            ConsoleSystem.WriteLine($"Vergelijk member {member.Id} cD {member.ChangedDate}");

            // A const interpolated string compiles only because both IClient parts are constants.
            // The same endpoint is used for every member.
            const string url = $"{IClient.Server_001}{IClient.Reverse_Find_ChangedDate_On_Record}";
            
            // Only the member Id, as text, is sent. faalt reports a failed request and data
            // carries the reply.
            var (faalt, data) = await RequestOsSocket.Send(url,
                member.Id.ToString());

            // A failed request skips just this member: it is not forwarded, and the loop continues
            // with the rest.
            if (faalt)
            {
                ConsoleSystem.WriteLine($"We krijgen niet de juiste informatie retour.");
                // responseState is overwritten for each member, so after the loop it reflects only
                // the last member handled (NotOk, Ok or InvalidParameters).
                responseState = ResponseState.NotOk;
                continue;
            }
            // Set before parsing, so a reply that fails to deserialize still moves it to
            // InvalidParameters just below.
            responseState = ResponseState.Ok;

            // The reply body should hold an IsNewerRecordResponse. A JSON null gives null and
            // skips the member.
            var item = JsonConvert.DeserializeObject<IsNewerRecordResponse>(data.Data);
            if (item is null)
            {
                responseState = ResponseState.InvalidParameters;
                continue;
            }

            // Only replies with IsNewerItem set add the member. Any other reply leaves it out of
            // the outgoing list.
            if (item.IsNewerItem)
            {
                ConsoleSystem.WriteLine($"Was toegevoed omdat item frisser was");
                membersToSend.Add(member);
            }
        }

        // The count logged is the number of members collected for sending.
        ConsoleSystem.WriteLine($"Nu gaan we de deltasynchronizatie sturen naar de slave device. Totaal {membersToSend.Count} slaves.");
        
        // The destination is built from Client_001 plus Client_InCommingChanges_001, also a
        // compile-time constant.
        const string url2 = $"{IClient.Client_001}{IClient.Client_InCommingChanges_001}";
        
        // One request carries all collected members.
        await RequestOsSocket.Send(url2, JsonConvert.SerializeObject(membersToSend));
    }

    /// <summary>
    /// 001
    /// </summary>
    (int gelukt, int faalt) Response_GetMemberDataBlock1()
    {
        // A null or empty payload becomes an empty list rather than an exception.
        var members = JsonConvert.DeserializeObject<List<Database.Models.Member>>(response.Data) ?? [];

        // count is the number of local entries dropped because the payload no longer has their Id.
        // It is used only in the log line.
        var count = 0;
        
        // Looping over a ToList() copy lets the loop remove from the live MembersList. Removing
        // from a List<T> while enumerating it directly throws InvalidOperationException.
        foreach (var item in Statics.Statics.MembersList.ToList())
        {
            // Matching is by Id only, with a linear search for each local entry, so the cost is
            // local count times payload count.
            var member = members.FirstOrDefault(m => m.Id == item.Id);
            // Example: local Ids {1, 2, 3} and payload Ids {2, 3, 4}. Ids 2 and 3 are kept, Id 1
            // is removed and count ends at 1. An empty payload removes every local member.
            if (member is not null) continue;
            
            Statics.Statics.MembersList.Remove(item);
            count++;
        }
        
        // Logged before the add pass, so the number covers removals only.
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process members
        foreach (var member in members)
        {
            // Contains uses the Member type's equality, not the Id. When it finds a match, the old
            // object is removed so that the incoming copy takes its place at the end of the list.
            if (Statics.Statics.MembersList.Contains(member))
                Statics.Statics.MembersList.Remove(member);

            // Every payload member is appended here, so in the example Id 4 is added and Ids 2 and
            // 3 end up as the incoming objects.
            Statics.Statics.MembersList.Add(member);
        }

        return (0, 0);
    }
    
    /// <summary>
    /// 002
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock2()
    {
        // Attendance records get the same two passes. An empty payload empties AttendanceList
        // entirely, because no local Id then has a match.
        var members = JsonConvert.DeserializeObject<List<Database.Models.Attendance>>(response.Data) ?? [];

        var count = 0;
        
        // The ToList() copy allows removing from AttendanceList inside the loop.
        foreach (var item in Statics.Statics.AttendanceList.ToList())
        {
            // A local record survives only when some payload record carries the same Id.
            var member = members.FirstOrDefault(m => m.Id == item.Id);
            if (member is not null) continue;
            
            Statics.Statics.AttendanceList.Remove(item);
            count++;
        }
        
        // The log text is shared with the member handler, but count here is attendance records.
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process members
        foreach (var member in members)
        {
            // Unlike the member handler, an entry equal to an existing one is skipped rather than
            // replaced, so the existing object stays where it is.
            if (Statics.Statics.AttendanceList.Contains(member)) continue;
            Statics.Statics.AttendanceList.Add(member);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// 003
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock3()
    {
        // CalibersList follows the same pattern: local Ids missing from the payload are dropped,
        // then payload entries not already present are added.
        var members = JsonConvert.DeserializeObject<List<Database.Models.Caliber>>(response.Data) ?? [];

        var count = 0;
        
        // The loop walks a copy so that CalibersList can shrink during it.
        foreach (var item in Statics.Statics.CalibersList.ToList())
        {
            var member = members.FirstOrDefault(m => m.Id == item.Id);
            if (member is not null) continue;
            
            Statics.Statics.CalibersList.Remove(item);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process members
        foreach (var member in members)
        {
            // Whether a caliber with a known Id but changed fields counts as present depends on
            // Caliber's Equals, since Contains does not look at Ids.
            if (Statics.Statics.CalibersList.Contains(member)) continue;
            Statics.Statics.CalibersList.Add(member);
        }

        return (0, 0);
    }
    
    /// <summary>
    /// 004
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock4()
    {
        // Caliber types use the same two passes, and an empty payload clears CalibersTypesList.
        var members = JsonConvert.DeserializeObject<List<Database.Models.CaliberTypes>>(response.Data) ?? [];

        var count = 0;
        
        // The copy made by ToList() keeps the enumeration valid while entries are removed.
        foreach (var item in Statics.Statics.CalibersTypesList.ToList())
        {
            var member = members.FirstOrDefault(m => m.Id == item.Id);
            if (member is not null) continue;
            
            Statics.Statics.CalibersTypesList.Remove(item);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process members
        foreach (var member in members)
        {
            // Entries the list already contains by equality are left as they are, and the others
            // are appended.
            if (Statics.Statics.CalibersTypesList.Contains(member)) continue;
            Statics.Statics.CalibersTypesList.Add(member);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// 005
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock5()
    {
        // Ammunition categories from the peer, with a JSON null treated as no records.
        var members = JsonConvert.DeserializeObject<List<Database.Models.AmmunitionCategories>>(response.Data) ?? [];

        var count = 0;
        
        foreach (var item in Statics.Statics.AmmoCategoriesList)
        {
            var member = members.FirstOrDefault(m => m.Id == item.Id);
            if (member is not null) continue;
            
            Statics.Statics.AmmoCategoriesList.Remove(member!);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process members
        foreach (var member in members)
        {
            // Each payload category that AmmoCategoriesList does not already contain by equality
            // is appended.
            if (Statics.Statics.AmmoCategoriesList.Contains(member)) continue;
            Statics.Statics.AmmoCategoriesList.Add(member);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// 006
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock6()
    {
        // Ammunition records from the peer, with a JSON null treated as no records.
        var members = JsonConvert.DeserializeObject<List<Database.Models.Ammunition>>(response.Data) ?? [];

        var count = 0;
        
        foreach (var item in Statics.Statics.AmmunationList)
        {
            var member = members.FirstOrDefault(m => m.Id == item.Id);
            if (member is not null) continue;
            
            Statics.Statics.AmmunationList.Remove(member!);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process members
        foreach (var member in members)
        {
            // A payload record is added only when AmmunationList has no equal entry, so an equal
            // record is not duplicated.
            if (Statics.Statics.AmmunationList.Contains(member)) continue;
            Statics.Statics.AmmunationList.Add(member);
        }
        
        return (0, 0);
    }

    /// <summary>
    /// 007
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock7()
    {
        // Wallet transaction history from the peer, with a JSON null treated as no records.
        var members = JsonConvert.DeserializeObject<List<Database.Models.WalletTransactionHistory>>(response.Data) ?? [];

        var count = 0;
        
        foreach (var item in Statics.Statics.WalletHistoryList)
        {
            var member = members.FirstOrDefault(m => m.Id == item.Id);
            if (member is not null) continue;
            
            Statics.Statics.WalletHistoryList.Remove(member!);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process members
        foreach (var member in members)
        {
            // A payload record is added only when WalletHistoryList has no equal entry.
            if (Statics.Statics.WalletHistoryList.Contains(member)) continue;
            Statics.Statics.WalletHistoryList.Add(member);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// 008
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock8()
    {
        // Sales history records from the peer, with a JSON null treated as no records.
        var members = JsonConvert.DeserializeObject<List<Database.Models.SalesDataHistory>>(response.Data) ?? [];

        var count = 0;
        
        foreach (var item in Statics.Statics.SalesHistoryList)
        {
            var member = members.FirstOrDefault(m => m.Id == item.Id);
            if (member is not null) continue;
            
            Statics.Statics.SalesHistoryList.Remove(member!);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process members
        foreach (var member in members)
        {
            // A payload record is added only when SalesHistoryList has no equal entry.
            if (Statics.Statics.SalesHistoryList.Contains(member)) continue;
            Statics.Statics.SalesHistoryList.Add(member);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// 009
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock9()
    {
        // These are AttendanceHistory records, and a JSON null is treated as none.
        var changedDates = JsonConvert.DeserializeObject<List<AttendanceHistory>>(response.Data) ?? [];

        var count = 0;
        
        foreach (var item in Statics.Statics.AttendanceHistoryList)
        {
            var changedDate = changedDates.FirstOrDefault(c => c.Id == item.Id);
            if (changedDate is not null) continue;
            
            Statics.Statics.AttendanceHistoryList.Remove(changedDate!);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process members
        foreach (var changedDate in changedDates)
        {
            // A payload record is added only when AttendanceHistoryList has no equal entry.
            if (Statics.Statics.AttendanceHistoryList.Contains(changedDate)) continue;
            Statics.Statics.AttendanceHistoryList.Add(changedDate);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// 010
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock10()
    {
        // Attendance status types from the peer, with a JSON null treated as no records.
        var members = JsonConvert.DeserializeObject<List<AttendanceStatusType>>(response.Data) ?? [];

        var count = 0;
        
        foreach (var item in Statics.Statics.AttendanceTypesList)
        {
            var member = members.FirstOrDefault(m => m.Id == item.Id);
            if (member is not null) continue;
            
            Statics.Statics.AttendanceTypesList.Remove(member!);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process members
        foreach (var member in members)
        {
            // A payload type is added only when AttendanceTypesList has no equal entry.
            if (Statics.Statics.AttendanceTypesList.Contains(member)) continue;
            Statics.Statics.AttendanceTypesList.Add(member);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// 011
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock11()
    {
        // Member categories are reconciled against MemberCategoriesStatics.List rather than a list
        // on Statics.Statics.
        var items = JsonConvert.DeserializeObject<List<MemberCategories>>(response.Data) ?? [];

        var count = 0;
        
        // ToList() takes a snapshot, so entries can be removed from the live list inside the loop.
        foreach (var item in MemberCategoriesStatics.List.ToList())
        {
            // Example: local Ids {5, 6} and payload Ids {6} remove Id 5 and leave count at 1.
            var item1 = items.FirstOrDefault(m => m.Id == item.Id);
            if (item1 is not null) continue;
            
            MemberCategoriesStatics.List.Remove(item);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        foreach (var item in items)
        {
            // Payload categories with no equal entry are appended, and equal ones are left in
            // place.
            if (MemberCategoriesStatics.List.Contains(item)) continue;
            MemberCategoriesStatics.List.Add(item);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// 012
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock12()
    {
        // Targets use the same drop-then-add passes, so an empty payload clears TargetList.
        var items = JsonConvert.DeserializeObject<List<Target>>(response.Data) ?? [];

        var count = 0;
        
        // Iterating a copy allows TargetList.Remove inside the loop.
        foreach (var item in Statics.Statics.TargetList.ToList())
        {
            var item1 = items.FirstOrDefault(m => m.Id == item.Id);
            if (item1 is not null) continue;
            
            Statics.Statics.TargetList.Remove(item);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        foreach (var item in items)
        {
            // Equality, not Id, decides whether a target is already present.
            if (Statics.Statics.TargetList.Contains(item)) continue;
            Statics.Statics.TargetList.Add(item);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// 013
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock13()
    {
        // Role records are reconciled into CurrentUserStatics.RolesList, which is the list the
        // rest of the program reads roles from.
        var items = JsonConvert.DeserializeObject<List<UserRoles>>(response.Data) ?? [];

        var count = 0;
        
        // The snapshot from ToList() lets roles be removed while looping.
        foreach (var item in CurrentUserStatics.RolesList.ToList())
        {
            var user1 = items.FirstOrDefault(m => m.Id == item.Id);
            if (user1 is not null) continue;
            
            CurrentUserStatics.RolesList.Remove(item);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process members
        foreach (var user in items)
        {
            // A role equal to an existing one is skipped. Otherwise it is appended.
            if (CurrentUserStatics.RolesList.Contains(user)) continue;
            CurrentUserStatics.RolesList.Add(user);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// 014
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock14()
    {
        // Weapon categories use the same two passes, and an empty payload clears
        // WeaponCategoryList.
        var items = JsonConvert.DeserializeObject<List<WeaponCategory>>(response.Data) ?? [];

        var count = 0;
        
        // The copy lets the loop remove from WeaponCategoryList safely with respect to
        // enumeration.
        foreach (var item in Statics.Statics.WeaponCategoryList.ToList())
        {
            var item1 = items.FirstOrDefault(m => m.Id == item.Id);
            if (item1 is not null) continue;
            
            Statics.Statics.WeaponCategoryList.Remove(item);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        foreach (var item in items)
        {
            // Only payload categories with no equal entry are appended.
            if (Statics.Statics.WeaponCategoryList.Contains(item)) continue;
            Statics.Statics.WeaponCategoryList.Add(item);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// 015
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock15()
    {
        // Weapon types from the peer, with a JSON null treated as no records.
        var items = JsonConvert.DeserializeObject<List<WeaponTypes>>(response.Data) ?? [];

        var count = 0;
        
        foreach (var item in Statics.Statics.WeaponTypesList)
        {
            var item1 = items.FirstOrDefault(m => m.Id == item.Id);
            if (item1 is null) continue;
            
            Statics.Statics.WeaponTypesList.Remove(item1);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process items
        foreach (var item in items)
        {
            // A payload type is appended only when WeaponTypesList has no equal entry.
            if (Statics.Statics.WeaponTypesList.Contains(item)) continue;
            Statics.Statics.WeaponTypesList.Add(item);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// 016
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock16()
    {
        // Member tag types from the peer, with a JSON null treated as no records.
        var items = JsonConvert.DeserializeObject<List<UserTagTypes>>(response.Data) ?? [];

        var count = 0;
        
        foreach (var item in Statics.Statics.MemberTagTypeList)
        {
            var item1 = items.FirstOrDefault(m => m.Id == item.Id);
            if (item1 is null) continue;
            
            Statics.Statics.MemberTagTypeList.Remove(item1);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process items
        foreach (var item in items)
        {
            // A payload tag type is appended only when MemberTagTypeList has no equal entry.
            if (Statics.Statics.MemberTagTypeList.Contains(item)) continue;
            Statics.Statics.MemberTagTypeList.Add(item);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// 017
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock17()
    {
        // Member tags from the peer, with a JSON null treated as no records.
        var items = JsonConvert.DeserializeObject<List<UserTags>>(response.Data) ?? [];

        var count = 0;
        
        foreach (var item in Statics.Statics.MemberTagList)
        {
            var item1 = items.FirstOrDefault(m => m.Id == item.Id);
            if (item1 is null) continue;
            
            Statics.Statics.MemberTagList.Remove(item1);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process items
        foreach (var item in items)
        {
            // A payload tag is appended only when MemberTagList has no equal entry.
            if (Statics.Statics.MemberTagList.Contains(item)) continue;
            Statics.Statics.MemberTagList.Add(item);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// 018
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock18()
    {
        // Weapons use the drop-then-add passes, followed by a step that keeps
        // WeaponsStatics.Current pointing into the refreshed list.
        var items = JsonConvert.DeserializeObject<List<Weapons>>(response.Data) ?? [];

        var count = 0;
        
        // Looping over a copy lets WeaponsStatics.List be modified inside the loop.
        foreach (var item in WeaponsStatics.List.ToList())
        {
            var item1 = items.FirstOrDefault(m => m.Id == item.Id);
            if (item1 is not null) continue;
            
            WeaponsStatics.List.Remove(item);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process items
        foreach (var item in items)
        {
            // Weapons already in the list by equality are kept as they are, and the others are
            // appended.
            if (WeaponsStatics.List.Contains(item)) continue;
            WeaponsStatics.List.Add(item);
        }
        
        // hoogste tijd om het huidige wapen met het wapen binnen de lijst te vervangen!
        if (WeaponsStatics.Current is not null)
        {
            // Current may still reference an object from before this sync. Looking it up by Id
            // makes it point at the list's entry for that Id. If the Id was removed above,
            // FindIndex returns -1 and Current keeps its old object.
            var index = WeaponsStatics.List.FindIndex(x => x.Id == WeaponsStatics.Current.Id);
            
            // FindIndex yields either -1 or a valid index, so this check passes exactly when a
            // match exists.
            if (index >= 0 && index < WeaponsStatics.List.Count)
                WeaponsStatics.Current = WeaponsStatics.List[index];
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// 019
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock19()
    {
        // Canteen items from the peer, with a JSON null treated as no records.
        var items = JsonConvert.DeserializeObject<List<CanteenItems>>(response.Data) ?? [];

        var count = 0;
        
        foreach (var item in CanteenItemsStatics.List)
        {
            var item1 = items.FirstOrDefault(m => m.Id == item.Id);
            if (item1 is null) continue;
            
            CanteenItemsStatics.List.Remove(item1);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process items
        foreach (var item in items)
        {
            // A payload item is appended only when CanteenItemsStatics.List has no equal entry.
            if (CanteenItemsStatics.List.Contains(item)) continue;
            CanteenItemsStatics.List.Add(item);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// 020
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock20()
    {
        // Weapon handout history from the peer, with a JSON null treated as no records.
        var items = JsonConvert.DeserializeObject<List<WeaponsHandoutHistory>>(response.Data) ?? [];

        var count = 0;
        
        foreach (var item in Statics.Statics.WeaponsHandoutHistoryList)
        {
            var item1 = items.FirstOrDefault(m => m.Id == item.Id);
            if (item1 is null) continue;
            
            Statics.Statics.WeaponsHandoutHistoryList.Remove(item1);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process items
        foreach (var item in items)
        {
            // A payload record is appended only when WeaponsHandoutHistoryList has no equal entry.
            if (Statics.Statics.WeaponsHandoutHistoryList.Contains(item)) continue;
            Statics.Statics.WeaponsHandoutHistoryList.Add(item);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// 021
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock21()
    {
        // Introducee register entries from the peer, with a JSON null treated as no records.
        var items = JsonConvert.DeserializeObject<List<IntroduceeRegister>>(response.Data) ?? [];

        var count = 0;
        
        foreach (var item in IntroduceeRegisterStatics.List)
        {
            var item1 = items.FirstOrDefault(m => m.Id == item.Id);
            if (item1 is null) continue;
            
            IntroduceeRegisterStatics.List.Remove(item1);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process items
        foreach (var item in items)
        {
            // A payload entry is appended only when IntroduceeRegisterStatics.List has no equal
            // entry.
            if (IntroduceeRegisterStatics.List.Contains(item)) continue;
            IntroduceeRegisterStatics.List.Add(item);
        }
        
        return (0, 0);
    }
    /// <summary>
    /// 022
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock22()
    {
        // SytarexTypes records from the peer, with a JSON null treated as no records.
        var items = JsonConvert.DeserializeObject<List<SytarexTypes>>(response.Data) ?? [];

        var count = 0;
        
        foreach (var item in SytarexTypesStatics.List)
        {
            var item1 = items.FirstOrDefault(m => m.Id == item.Id);
            if (item1 is null) continue;
            
            SytarexTypesStatics.List.Remove(item1);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process items
        foreach (var item in items)
        {
            // A payload record is appended only when SytarexTypesStatics.List has no equal entry.
            if (SytarexTypesStatics.List.Contains(item)) continue;
            SytarexTypesStatics.List.Add(item);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// Block 23
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock23()
    {
        // SytarexCards records from the peer, with a JSON null treated as no records.
        var items = JsonConvert.DeserializeObject<List<SytarexCards>>(response.Data) ?? [];

        var count = 0;
        
        foreach (var item in SytarexCardsStatics.List)
        {
            var item1 = items.FirstOrDefault(m => m.Id == item.Id);
            if (item1 is null) continue;
            
            SytarexCardsStatics.List.Remove(item1);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process items
        foreach (var item in items)
        {
            // A payload record is appended only when SytarexCardsStatics.List has no equal entry.
            if (SytarexCardsStatics.List.Contains(item)) continue;
            SytarexCardsStatics.List.Add(item);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// Block 24
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock24()
    {
        // SytarexResults records from the peer, with a JSON null treated as no records.
        var items = JsonConvert.DeserializeObject<List<SytarexResults>>(response.Data) ?? [];

        var count = 0;
        
        foreach (var item in SytarexResultsStatics.List)
        {
            var item1 = items.FirstOrDefault(m => m.Id == item.Id);
            if (item1 is null) continue;
            
            SytarexResultsStatics.List.Remove(item1);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process items
        foreach (var item in items)
        {
            // A payload record is appended only when SytarexResultsStatics.List has no equal
            // entry.
            if (SytarexResultsStatics.List.Contains(item)) continue;
            SytarexResultsStatics.List.Add(item);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// Block 25
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock25()
    {
        // Settings use the drop-then-add passes, so a setting whose Id the peer no longer sends
        // disappears from SettingsList.
        var items = JsonConvert.DeserializeObject<List<Setting>>(response.Data) ?? [];

        var count = 0;
        
        // Iterating a copy lets SettingsList.Remove run inside the loop.
        foreach (var item in SettingsStatics.SettingsList.ToList())
        {
            var item1 = items.FirstOrDefault(m => m.Id == item.Id);
            if (item1 is not null) continue;
            
            SettingsStatics.SettingsList.Remove(item);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process items
        foreach (var item in items)
        {
            // A setting equal to an existing one is skipped. A setting with a known Id but a
            // different value is appended only if Setting's equality tells them apart.
            if (SettingsStatics.SettingsList.Contains(item)) continue;
            SettingsStatics.SettingsList.Add(item);
        }
        
        return (0, 0);
    }
    
    /// <summary>
    /// Block 26
    /// </summary>
    private (int gelukt, int faalt) Response_GetMemberDataBlock26()
    {
        // User settings follow the same two passes, and an empty payload clears UserSettingsList.
        var items = JsonConvert.DeserializeObject<List<UserSettings>>(response.Data) ?? [];

        var count = 0;
        
        // The ToList() snapshot keeps enumeration valid while entries are removed.
        foreach (var item in UserSettingsStatics.UserSettingsList.ToList())
        {
            var item1 = items.FirstOrDefault(m => m.Id == item.Id);
            if (item1 is not null) continue;
            
            UserSettingsStatics.UserSettingsList.Remove(item);
            count++;
        }
        
        ConsoleSystem.WriteLine($"Geweldig we hebben {count} leden verwijderd");
        
        // process items
        foreach (var item in items)
        {
            // Only payload user settings with no equal entry are appended.
            if (UserSettingsStatics.UserSettingsList.Contains(item)) continue;
            UserSettingsStatics.UserSettingsList.Add(item);
        }
        
        return (0, 0);
    }
    #endregion
}
