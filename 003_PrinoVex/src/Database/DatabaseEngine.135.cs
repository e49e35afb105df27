/*
 * Part of a partial DatabaseEngine class that reads and writes the members, events, attendance,
 * contribution fees, tags, queues and picture archive held in the SQLite connection `_database`.
 * Most methods first call EnsureConnectionOpen and then query through sqlite-net. The XML import
 * path runs in order: find or create a master event for the participants' date, link it to
 * matching Flitsmeister tags, match each participant to a Member, write attendance, then remove
 * stale events. Contribution matrices are built per active member from section fees and paid
 * contributions. Deletes and restores of attendance raise OnAttendanceChanged, and tag deletion
 * raises FlitsmeisterTagChanged, so listeners can refresh.
 */
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Xml.Linq;
using System.Xml.XPath;
using PrinoVex.Database.DbEventArgs;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;

namespace PrinoVex.Database;
#pragma warning disable CS1591

/// <summary>
/// Class responsible for handling the database.
/// </summary>
public partial class DatabaseEngine : IDisposable
{
    public event MemberChangedEventHandler? MemberChanged;
    public event MemberStatusChangedEventHandler? MemberStatusChanged;
    /// <summary>
    /// Raised by the attendance delete and restore methods in this file. Hard deletes fill
    /// DeletedRowGuids with a quoted, comma-separated list such as 'x','y'. Per-row soft deletes
    /// and restores fill Attendance with the changed row.
    /// </summary>
    public event AttendanceChanged? OnAttendanceChanged;
    public event EventTagChangedEventHandler? EventTagChanged;
    /// <summary>
    /// Raised by DeleteTag with EntryState.Deleted after the row has been removed.
    /// </summary>
    public event FlitsmeisterTagChangedEventHandler? FlitsmeisterTagChanged;

    /// <summary>
    /// Constant used to make sure a Legitimation location is in the correct format.
    /// </summary>
    private const string imageUrlStartString = "https://";

    /// <summary>
    /// Result order is groups by DisplayOrder, then members by FirstName inside each group. Only
    /// WinUI-available groups are used, and only members that are WinUI-available, have an
    /// EnableDateTime and have no DisableDateTime. A member in a group that is not WinUI-available
    /// is not returned.
    /// </summary>
    public async Task<List<ShooterDataModel>> GetShootersAsync()
    {
        EnsureConnectionOpen();
        var foundShooters = new List<ShooterDataModel>();
        // Loaded once and matched in memory per member. A member whose StatusTypeRowGuid matches
        // no loaded type gets a null status type passed to the model.
        var statusTypes = await _database.Table<AttendanceStatusType>().Where(i => i.Availability == DevicePlatform.WinUI).ToListAsync();

        var parkourGroups = await _database.Table<ParkourGroup>()
            .Where(i => i.Availability == DevicePlatform.WinUI)
            .OrderBy(i => i.DisplayOrder)
            .ToListAsync();

        foreach (ParkourGroup group in parkourGroups)
        {
            var members = await _database.Table<Member>()
                .Where(i => (i.EnableDateTime != null && i.DisableDateTime == null) && i.ParkourGroupRowGuid == group.RowGuid && i.Availability == DevicePlatform.WinUI)
                .OrderBy(i => i.FirstName)
                .ToListAsync();

            foreach (Member member in members)
            {
                var value = new ShooterDataModel(member, statusTypes.FirstOrDefault(s => s.RowGuid == member.StatusTypeRowGuid));
                if (value is null)
                    continue;
                value.ParkourGroup = group.DisplayName;
                // Legitimation images are resolved one member at a time, so a blob lookup is
                // awaited for every shooter whose image source is not already a full https URL.
                await UpdateLegitimationImageSourceAsync(value);
                foundShooters.Add(value);
            }
        }

        return foundShooters;
    }

    /// <summary>
    /// Members whose IsEmptyMembershipID is true have RemoveMembershipIDGeneratedProperty applied
    /// before SaveMember writes them. Every other member is saved unchanged.
    /// </summary>
    public async Task UpdateMemberAsync(Member member)
    {
        if (member.IsEmptyMembershipID)
        {
            member.RemoveMembershipIDGeneratedProperty();
        }

        await SaveMember(member);
    }

    /// <summary>
    /// Searches the Members database for a member who has a specified medical date.
    /// </summary>
    /// <param name="searchDate"></param>
    /// <returns></returns>
    public async Task<List<Member>> GetMembersWithMedicalExpirationsAfter(DateTime searchDate)
    {
        // The comparison is inclusive, so a member expiring exactly at searchDate is included.
        // Results are sorted by LastName, and an empty list comes back when nothing matches.
        EnsureConnectionOpen();

        var foundMembers = await _database.Table<Member>()
           .Where(i => (i.MedicalCheckExpiration >= searchDate))
           .OrderBy(i => i.LastName)
           .ToListAsync();

        return foundMembers;
    }

    /// <summary>
    /// Updates a Legitimation Image Source URL for a given Shooter Data Model.
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public async Task UpdateLegitimationImageSourceAsync(ShooterDataModel? model)
    {
        if (model?.LegitimationImageSource.Length > 0 && !model.LegitimationImageSource.StartsWith(imageUrlStartString))
        {
            var result = await GetBlobUrlFromImageNameAsync(new BlobDescription(null, model.LegitimationImageSource));
            // When the blob lookup gives no container name or blob name, the model keeps its
            // original image name.
            if (result?.BlobClient?.BlobContainerName is null || result.BlobClient.Name is null)
                return;
            model.LegitimationImageSource = WebAPICallHelpers.GetBlobNoAuthUrl(result.BlobClient.BlobContainerName, result.BlobClient.Name);
        }
    }

    public async Task UpdateTagFromFlitsmeisterAsync(Member member, FTTagsInOrganisation tag)
    {
        EnsureConnectionOpen();

        // Two-step tag swap: this member's row takes the real tag id here.
        // FlitsmeisterTagID must stay unique, so the old holder is moved out of the way first. For
        // idTag 42, this member's row becomes 42.
        var statement = await _database.ExecuteScalarAsync<int>(
            @"UPDATE Member SET 
                FlitsmeisterTagID = ?,
                FlitsmeisterTagName = ?,
                FlitsmeisterComment = ?,
                User_RowGuid = ?
            WHERE
                RowGuid = ?", new object?[]
            {
                tag.idTag,
                tag.displayName,
                tag.comment,
                App.UserMutex?.UserGuid,
                member.RowGuid,
            });

        // The second statement targets one other member whose FlitsmeisterTagID equals idTag +
        // 100000, which is 100042 for idTag 42, and writes 100000 + idTag to that row. The scalar
        // subquery picks one RowGuid, so at most one other row is changed. It runs after the first
        // update and excludes this member by RowGuid.
        await _database.ExecuteScalarAsync<int>(
            @"UPDATE Member SET 
                FlitsmeisterTagID = 100000 + ?
            WHERE
                RowGuid = (SELECT RowGuid FROM Member WHERE RowGuid != ? AND FlitsmeisterTagID = ?)", new object?[]
            {
                tag.idTag,
                member.RowGuid,
                tag.idTag + 100000,
            });
    }

    /// <summary>
    /// Builds one model per active member per active yearly contribution event. With 2 active
    /// members and 3 contribution events, 6 models are returned, with months 1, 2 and 3 for each
    /// member.
    /// </summary>
    public async Task<List<EPassMatrixModel>> GenerateEPassMatrixAsync()
    {
        EnsureConnectionOpen();
        var eventObjects = new List<EPassMatrixModel>();
        var members = await _database.Table<Member>().OrderBy(i => i.FirstName).ToListAsync();
        var sections = await _database.Table<Section>().OrderBy(i => i.Shortname).ToListAsync();

        // Only yearly contribution events that are enabled and not disabled are used, ordered by
        // DisplayOrder. That order decides which month number each event receives.
        var verenigingsContributie = await _database.Table<Event>().Where(i => i.IsYearlyContribution == true && i.EnableDateTime.HasValue && !i.DisableDateTime.HasValue)
            .OrderBy(i => i.DisplayOrder).ToListAsync();

        foreach (var member in members.Where(i => i.EnableDateTime != null && i.DisableDateTime == null))
        {
            // The month counter resets to 1 for every member and rises by one per contribution
            // event. amountPerMonth is fixed at 10 for every bundle.
            var month = 1;
            foreach (Event contribution in verenigingsContributie)
            {
                // The section is looked up inside the inner loop, so the same member's section is
                // queried once per contribution event.
                var currentSection = await _database.Table<Section>().FirstOrDefaultAsync(i => i.RowGuid == member.SectionRowGuid);
                MemberEventObjectBundle bundle = new(member, contribution, sections, currentSection, month, amountPerMonth: 10);
                eventObjects.Add(new EPassMatrixModel(bundle));

                month++;
            }
        }
        return eventObjects;
    }

    /// <summary>
    /// Only works When <paramref name="freeDates"/> Contains data. Should be updated in the future to also work with empty <paramref name="freeDates"/> lists.
    /// </summary>
    /// <param name="skipExisting"></param>
    /// <param name="freeDates"></param>
    /// <returns></returns>
    public async Task<List<EventObjectBundle>?> GenerateContributionsPassMatrixAsync(bool skipExisting = false, List<DateOnly>? freeDates = null)
    {
        // A cancellation requested through Cts before the run, or between members, makes the whole
        // method return null instead of a partial list.
        if (Cts?.IsCancellationRequested == true)
            return null;
        EnsureConnectionOpen();
        List<EventObjectBundle> values = new();
        // A null result from GetAllMembersAsync, which it returns for an empty table, becomes an
        // empty list, so no member yields an empty result rather than null.
        var members = await GetAllMembersAsync() ?? [];
        var sections = (await GetAllSectionsAsync("") ?? []).OrderBy(i => i.Shortname);

        foreach (var member in members.Where(i => i.EnableDateTime != null && i.DisableDateTime == null))
        {
            if (Cts?.IsCancellationRequested == true)
                return null;
            var currentSection = await _database.Table<Section>().FirstOrDefaultAsync(i => i.RowGuid == member.SectionRowGuid);
            // With skipExisting, members whose section defines its own amount are left out of the
            // matrix. Without it, every active member is processed.
            if (HasSectionCustomContribution(currentSection) is true && skipExisting is true)
                continue;
            // The bundle starts with no event, month 0 and amount 0. UpdateMemberBundleModel then
            // sets CurrentYear and returns its Events, which are written back onto the bundle.
            MemberEventObjectBundle bundle = new(member, null, sections, currentSection, 0, 0);
            bundle.Events = await UpdateMemberBundleModel(bundle);
            // GetContributionsEventObject may return null for a member, and such members are
            // dropped from the list.
            var eventObj = GetContributionsEventObject(bundle, skipExisting, freeDates);
            if (eventObj is not null)
                values.Add(eventObj);
        }

        return values;

        // True only when all three amount fields are set. A null section yields false, because
        // each null-conditional comparison is then null != null.
        static bool? HasSectionCustomContribution(Section? section) => section?.AmountCents != null && section?.AmountCurrency != null && section?.AmountPrecision != null;
    }

    /// <summary>
    /// Runs the monthly matrix first and the interdistrict events second, one after the other, and
    /// returns them as one list with monthly entries first.
    /// </summary>
    public async Task<List<EventObjectBundle>?> GenerateAllContributionsPassMatrixAsync(
        bool skipExisting = false,
        List<DateOnly>? freeDates = null,
        bool useCurrentInterdistricts = false)
    {
        List<EventObjectBundle>? monthlyValues = await GenerateContributionsPassMatrixAsync(skipExisting, freeDates);
        List<EventObjectBundle>? interdistrictValues = await GenerateInterdistrictEventForCurrentEventsAsync(skipExisting, freeDates, useCurrentInterdistricts);

        // A null from either step, such as after a cancellation, discards both results and returns
        // null.
        if (monthlyValues is null || interdistrictValues is null)
            return null;


        monthlyValues.AddRange(interdistrictValues);

        return monthlyValues;
    }

    #region Import XML Events
    /// <summary>
    /// The XML string is converted into an Events object by XmlConvert.GetXmlEvents before the
    /// import itself starts.
    /// </summary>
    public async Task ImportXmlSomaEventsAsync(string xmlString, bool useEmpireTags = false)
    {
        EnsureConnectionOpen();

        Events someEvents = XmlConvert.GetXmlEvents(xmlString);
        await ImportSoapEventAsync(someEvents, useEmpireTags);
    }

    /// <summary>
    /// Order matters: the master event must exist before tags are linked to it and before
    /// attendance is checked against its RowGuid. The stale-event cleanup runs only after every
    /// participant has been processed.
    /// </summary>
    private async Task ImportSoapEventAsync(Events events, bool useEmpireTags)
    {
        EnsureConnectionOpen();

        Event masterEvent = await GetMatchingEventByDateOnlyAsync(events);
        await ApplyMatchingTag(masterEvent, events);

        // A single bundle is reused for every participant. Only its Member is replaced before each
        // HandleEventImport call, so the master event stays shared.
        MemberEventObjectBundle bundle = new(null!, masterEvent, null!, null, 0);
        foreach (XmlDescription xmlDescription in events.XmlDescriptions)
        {
            // Name and section updates for the participant are saved before their event entries
            // are read, so the member lookups that follow see the updated Name.
            await ApplyNameTag(xmlDescription);
            await ApplyKaderEventTag(xmlDescription);
            var doc = await Task.Run(() => XDocument.Parse(xmlDescription.Content));
            IEnumerable<XElement>? eventsXml = doc.Element("Participant")?.Element("Events")?.Elements();
            foreach (XElement eventXml in eventsXml!)
            {
                // The member is looked up again for every event element. Elements are skipped when
                // no member matches or when the member already has attendance for the master
                // event.
                var memberDataTable = await GetMemberDataTableAsync(xmlDescription);
                if (memberDataTable is not null && !await IsEventAlreadyFilledIn(memberDataTable.RowGuid, masterEvent.RowGuid))
                {
                    await ProcessEventIfNotDoubleAsync(useEmpireTags); // fill in attendance status

                    bundle.Member = memberDataTable;
                    HandleEventImport(eventXml, bundle);
                }
            }
        }

        // Gets all the old events for this day, and deletes them, if they don't match those of the users.
        await RemoveOldEventsAsync(events, masterEvent);
    }

    /// <summary>
    /// Removes every attendance row whose EventRowGuid or SubeventRowGuid is this event, then the
    /// event itself. The IN list uses one "?" placeholder per RowGuid, so the GUIDs are passed as
    /// parameters.
    /// </summary>
    public async Task DeleteEventWithAttendance(Event someEvent)
    {
        List<Guid> rowGuids = (await _database.Table<Attendance>().Where(i => i.EventRowGuid == someEvent.RowGuid || i.SubeventRowGuid == someEvent.RowGuid).ToListAsync()).Select(i => i.RowGuid).ToList();
        // The quoted list is built only for the change notification, for example 'g1','g2'. With
        // no rows it is just two quote characters.
        string? rowGuidsString = "'" + string.Join<Guid>("','", rowGuids) + "'";
        await _database.ExecuteScalarAsync<int>($"DELETE FROM Attendance WHERE RowGuid in ({string.Join(",", rowGuids.Select(_ => "?"))})", rowGuids.Cast<object>().ToArray());
        await _database.DeleteAsync(someEvent);

        AttendanceChangedEventArgs attendanceChangedEventArgs = new()
        {
            DeletedRowGuids = rowGuidsString,
        };
        // Listeners are told only after both deletes have been awaited.
        OnAttendanceChanged?.Invoke(this, attendanceChangedEventArgs);
    }

    public async Task DeleteAttendanceAsync(Attendance key)
    {
        // Formatted like the multi-row list in DeleteEventWithAttendance, with a single quoted
        // GUID, so listeners can parse both the same way.
        string rowGuidsString = $"'{key.RowGuid.ToString()}'";
        await _database.ExecuteScalarAsync<int>("DELETE FROM Attendance WHERE RowGuid = ?", key.RowGuid);

        AttendanceChangedEventArgs attendanceChangedEventArgs = new()
        {
            DeletedRowGuids = rowGuidsString,
        };
        OnAttendanceChanged?.Invoke(this, attendanceChangedEventArgs);
    }

    /// <summary>
    /// Soft-deletes today's attendance for the member, using the local clock. Nothing happens
    /// unless GetEventStateAsync reports that today is already filled.
    /// </summary>
    public async Task DeleteMemberAllEventsForToday(Member member)
    {
        EventState state = await GetEventStateAsync(member, DateOnly.FromDateTime(DateTime.Now));
        if (!state.AlreadyFilled)
            return;
        IEnumerable<Attendance>? attendance = await _database.Table<Attendance>().Where(i => i.MemberRowGuid == member.RowGuid).ToListAsync();
        if (attendance is null)
            return;
        foreach (Attendance item in attendance)
        {
            if (item.EventDateTime == null || item.EventDateTime.Value.Date != DateTime.Now.Date)
                continue;
            // Deleted works as a state code: 0 becomes 1 and 3 becomes 4. Any other value is left
            // unchanged, but the row is still written and the change event is still raised.
            switch (item.Deleted)
            {
                case 0:
                    item.Deleted = 1;
                    break;
                case 3:
                    item.Deleted = 4;
                    break;
            }
            // The update is not awaited, so the change event can fire before the write completes.
            _database.UpdateAsync(item);
            OnAttendanceChanged?.Invoke(this, new AttendanceChangedEventArgs() { Attendance = item });
        }
    }

    /// <summary>
    /// Reverses DeleteMemberAllEventsForToday by mapping Deleted 1 back to 0 and 4 back to 3. It
    /// works on the attendance carried in the member's event bundle, not on a fresh table query.
    /// </summary>
    public async Task RestoreMemberAllEventsForToday(Member member)
    {
        var eventBundle = await GetMemberEventObjectBundleAsync(member);
        DateOnly currentDate = DateOnly.FromDateTime(DateTime.Now);

        eventBundle.Events.ForEach(i =>
        {
            // Entries with no attendance, or with attendance not dated today, are skipped. The
            // date is compared against today at midnight.
            if (i.Attendance == null || (i.Attendance.EventDateTime == null || i.Attendance.EventDateTime.Value.Date != currentDate.ToDateTime(TimeOnly.MinValue)))
                return;
            switch (i.Attendance!.Deleted)
            {
                case 1:
                    i.Attendance!.Deleted = 0;
                    break;
                case 4:
                    i.Attendance!.Deleted = 3;
                    break;
            }
            // As in the delete path, the update is fire-and-forget, and the event is raised for
            // every entry that reaches this point.
            _database.UpdateAsync(i.Attendance);
            OnAttendanceChanged?.Invoke(this, new AttendanceChangedEventArgs() { Attendance = i.Attendance });
        });
    }

    /// <summary>
    /// Updates the Name used for display in the Shooters Menu.
    /// Handles difference between NamePrefix and IntervixFix.
    /// </summary>
    /// <param name="xmlDescription">XML from Atleta</param>
    /// <returns>Updated Member model</returns>
    private async Task<Member?> ApplyNameTag(XmlDescription xmlDescription)
    {
        // The member is found by GetMemberDataTableAsync. Name is then rebuilt from the stored
        // FirstName and Surname through XmlParser.GetMemberName and saved. Returns null when no
        // member matches.
        var doc = await Task.Run(() => XDocument.Parse(xmlDescription.Content));
        Member usefullData = await Task.Run(() => XmlParser.ParseUsefullData(doc));

        Member? memberDataTable = await GetMemberDataTableAsync(xmlDescription);
        if (memberDataTable is not null)
        {
            memberDataTable.Name = XmlParser.GetMemberName(memberDataTable.FirstName!, memberDataTable.Surname!);
            await UpdateMemberAsync(memberDataTable);
        }
        return memberDataTable;
    }

    /// <summary>
    /// Moves the matched member into the "Kader" or "Kadersport" section based on the participant's
    /// registration types. A missing member returns null before any section lookup.
    /// </summary>
    private async Task<Member?> ApplyKaderEventTag(XmlDescription xmlDescription)
    {
        EnsureConnectionOpen();

        var doc = await Task.Run(() => XDocument.Parse(xmlDescription.Content));
        Section? section = null;
        Member? member = await GetMemberDataTableAsync(xmlDescription);

        if (member is null)
            return null;


        var usefullData = await Task.Run(() => XmlParser.ParseUsefullData(doc));

        // A registration counts as one of these codes when the first space-separated word of its
        // RegistrationType equals a code, ignoring case. For example, "tt senior" matches TT.
        var beNamingsCodes = new string[] { "TT", "PV", "HK", "JK" };
        // Each matching registration overwrites section, so the last match in document order
        // decides. Registrations that match neither rule leave the earlier choice in place.
        foreach (XElement element in doc.XPathSelectElements("Participant/Registrations//Registration")!)
        {
            var name = element.Attribute("RegistrationType")!.Value;
            GetValue(member.SectionRowGuid.HasValue, member.SectionRowGuid ?? Guid.Empty, name);

            var isBenaming = beNamingsCodes.Any(i => name.Split(" ").First().Equals(i, StringComparison.OrdinalIgnoreCase) is true);

            if (isBenaming is true)
            {
                section = await _database.Table<Section>().FirstOrDefaultAsync(i => i.Name.Equals("Kader", StringComparison.OrdinalIgnoreCase));
            }
            else if (name.Contains("Kadersport"))
            {
                section = await _database.Table<Section>().FirstOrDefaultAsync(i => i.Name.Equals("Kadersport", StringComparison.OrdinalIgnoreCase));
            }
        }

        // The member is saved only when some registration chose a section. Otherwise their section
        // is left as it was.
        if (section != null)
        {
            member.SectionRowGuid = section.RowGuid;
            await UpdateMemberAsync(member);
        }

        return member;
    }

    /// <summary>
    /// The date comes from the first XML description only. A placeholder is searched for here only
    /// when that date parses and is before today.
    /// </summary>
    private async Task<Event> GetMatchingEventByDateOnlyAsync(Events events)
    {
        EnsureConnectionOpen();

        Event? masterEvent = null;
        var dateTime = DateTime.TryParse(events.XmlDescriptions.FirstOrDefault()?.EventStartDate, out var val);

        if (dateTime && val.Date < DateTime.Now.Date) // Event Date is in the past
        {
            // A placeholder is a SOMA event on that date with no AverageHoursWorked and a
            // TotalPrice of 0. It is counted first and then fetched with the same filter.
            int result = await _database.Table<Event>().Where(i =>
                  i.AlternativeEventDate!.Value.Date == val.Date &&
                  i.IsSomaEvent == true &&
                  i.AverageHoursWorked == null &&
                  i.TotalPrice == 0)
              .CountAsync();

            // Fill in the skipped empty event using the SOMA.
            if (result > 0)
            {
                masterEvent = await _database.Table<Event>().Where(i =>
                    i.AlternativeEventDate!.Value.Date == val.Date &&
                    i.IsSomaEvent == true &&
                    i.AverageHoursWorked == null &&
                    i.TotalPrice == 0)
                    .FirstOrDefaultAsync();
            }
        }

        // masterEvent stays null when no placeholder was found, and FirstOrDefaultAsync can return
        // null when the count races to zero. The check also covers a found event that carries
        // Guid.Empty.
        if (masterEvent is null || masterEvent.RowGuid == Guid.Empty)
            return await ManuallyCreateEvent(events);

        return masterEvent;
    }

    /// <summary>
    /// Repeats the placeholder search without the past-date limit, then creates a hidden SOMA event
    /// when none exists. DateTime.Parse throws on a start date it cannot parse, unlike the TryParse
    /// used by the caller.
    /// </summary>
    private async Task<Event> ManuallyCreateEvent(Events events)
    {
        var masterEvent = await _database.Table<Event>().Where(i =>
            // ReSharper disable once ReplaceWithSingleCallToFirstOrDefault
             i.AlternativeEventDate.Value.Date == DateTime.Parse(events.XmlDescriptions.FirstOrDefault()?.EventStartDate!).Date &&
                                                  i.IsSomaEvent == true && i.AverageHoursWorked == null && i.TotalPrice == 0)
             .FirstOrDefaultAsync();

        if (masterEvent is null)
        {
            if (_Log.IsEnabled(LogLevel.Debug))
                LoggerExtensions.LogDebug(_Log, "Manualy created event.");
            // The new event gets a fresh RowGuid and takes both AlternativeEventDate and
            // EnableDateTime from the first description's start date. Color stores the integer
            // value of Status.Active as text.
            masterEvent = new Event()
            {
                IsVisible = false,
                Name = XmlParser.GetEventName(events),
                ExternalId = XmlParser.GetEventExternalID(events),
                Note = events.LocationName,
                AlternativeEventDate = DateTime.Parse(events.XmlDescriptions.FirstOrDefault()!.EventStartDate!),
                EnableDateTime = DateTime.Parse(events.XmlDescriptions.FirstOrDefault()!.EventStartDate!),
                NotificationPriority = NotificationType.PushNotification,
                NotificationEventType = NotificationEventType.NewEvent,
                Color = ((int)Status.Active).ToString(),
                IsSomaEvent = true,
                RowGuid = Guid.NewGuid(),
            };

            // The event is saved through UpdateEventAsync with false before it is returned, so
            // later attendance rows can reference its RowGuid.
            await UpdateEventAsync(masterEvent, false);
        }

        return masterEvent;
    }

    /// <summary>
    /// Loads every member and matches in memory. It first tries the XML name tag against Name, or
    /// against NamePrefix and Surname joined with no separator. It then falls back to a
    /// case-insensitive match on both FirstName and Surname.
    /// </summary>
    private async Task<Member?> GetMemberDataTableAsync(XmlDescription xmlDescription)
    {
        EnsureConnectionOpen();
        var allMembers = await _database.Table<Member>().ToListAsync();
        // FirstOrDefault returns the first match in table order, so if two members share a name,
        // the earlier row wins.
        var foundMember = allMembers.FirstOrDefault(i => XmlParser.GetNameTag(xmlDescription) == i.Name || XmlParser.GetNameTag(xmlDescription) == i.NamePrefix + i.Surname);

        if (foundMember is null)
        {
            foundMember = allMembers.FirstOrDefault(
                i => XmlParser.GetMemberName(xmlDescription).FirstName.Equals(i.FirstName, StringComparison.OrdinalIgnoreCase) &&
                     XmlParser.GetMemberName(xmlDescription).Surname.Equals(i.Surname, StringComparison.OrdinalIgnoreCase));
        }

        return foundMember;
    }

    /// <summary>
    /// Links the event to every Flitsmeister tag whose Name equals the matching question's text.
    /// Nothing happens when the events have no matching question.
    /// </summary>
    private async Task ApplyMatchingTag(Event someEvent, Events events)
    {
        Question? question = XmlParser.GetMatchingQuestion(events);
        if (question is null)
            return;

        List<Guid>? currentTags = (await _database.Table<FlitsmeisterTag>().Where(i => i.Name.Equals(question.Text, StringComparison.OrdinalIgnoreCase)).ToListAsync()).Select(i => i.RowGuid).ToList();
        // If any one of those tags is already linked to this event, no links are added, even if
        // other matching tags are still unlinked.
        EventTag? foundTag = await _database.FindAsync<EventTag>(i => currentTags.Contains(i.FlitsmeisterTagRowguid) && i.EventRowGuid == someEvent.RowGuid);

        // If the event tags do not exist, create new ones.
        if (foundTag is not null)
            return;

        // One EventTag is inserted per matching tag. When no tag name matches the question,
        // currentTags is empty and nothing is inserted.
        foreach (Guid tag in currentTags)
        {
            await _database.InsertAsync(new EventTag
            {
                EventRowGuid = someEvent.RowGuid,
                FlitsmeisterTagRowguid = tag,
            });
        }
    }
    #endregion

    /// <summary>
    /// The result is either 100 or 0. It is 100 when any active yearly contribution event has an
    /// EnableDateTime in the current calendar month, in any year.
    /// </summary>
    public async Task<int> GetContributionPercentageAsync()
    {
        EnsureConnectionOpen();

        var contributionEvents = await _database.Table<Event>()
            .Where(i => i.IsYearlyContribution == true && i.EnableDateTime != null && i.DisableDateTime == null)
            .ToListAsync();

        return contributionEvents.Any(i => i.EnableDateTime.Value.Month == DateTime.Now.Month) ? 100 : 0;
    }

    /// <summary>
    /// Searches for any Medical Expiration dates from a given date.
    /// This method searches for
    /// - Equals
    /// - Two Weeks
    /// And
    /// Two Weeks after the expiration.
    /// </summary>
    /// <param name="fromDateTime"></param>
    /// <returns></returns>
    public async Task<bool> CheckForMedicalExpirationsAsync(DateTime fromDateTime)
    {
        // Each expiration record produces one local notification, worded according to its
        // NotificationType.
        var medicalDates = await GetMedicalExpirationsAsync(fromDateTime);
        foreach (MedicalExpiration? medicalRecord in medicalDates)
        {
            Member? currentMember = await _database.Table<Member>().Where(i => i.RowGuid == medicalRecord.MemberRowGuid).FirstOrDefaultAsync();
            string name = Member.GetFullName(currentMember);
            var message = "";

            switch (medicalRecord.NotificationType)
            {
                case NotificationPriority.ThirtyDaysUntilExpiration:
                    message = $"{name}: {BrivevioLocalResources.ExpirationMessage} {BrivevioLocalResources.ThirtyDays}.";
                    break;
                case NotificationPriority.FifteenDaysUntilExpiration:
                    message = $"{name}: {BrivevioLocalResources.ExpirationMessage} {BrivevioLocalResources.FifteenDays}.";
                    break;
                case NotificationPriority.ExpirationToday:
                    message = $"{name}: {BrivevioLocalResources.ExpirationMessage} {BrivevioLocalResources.Today}.";
                    break;
                case NotificationPriority.FifteenDaysAfterExpiration:
                    message = $"{name}: {BrivevioLocalResources.ExpirationMessageNoLongerValid} {BrivevioLocalResources.FifteenDaysAfterMessage}.";
                    break;
                case NotificationPriority.Expired:
                    message = $"{name}: {BrivevioLocalResources.ExpirationMessageNoLongerValid}";
                    break;
                // An unhandled NotificationType stops the loop and returns false. Notifications
                // already added for earlier records remain, and later records are not processed.
                default:
                    return false;
            }
            AddToLocalNotificationList(name, message);
        }

        // True when every record was handled, including when there are no records at all.
        return true;
    }

    public byte[] GenerateQRCode(Member? member)
    {
        // Returns the member's stored VCard bytes directly. No encoding or image work is done
        // here.
        return member!.VCard!;
    }


    /// <summary>
    /// Inserts a new Queue object with specified <paramref name="queueName"/>.
    /// </summary>
    /// <remarks>
    /// The <see cref="DevicePlatform.macOS"/> identifier denotes devices belonging to the SOMA
    /// </remarks>
    /// <param name="queueName"></param>
    /// <returns></returns>
    public async Task InsertQueueObject(string queueName)
    {
        // The existing-queue lookup runs for any name, but only the FlitsmeisterTag case acts on
        // it. Any other queueName inserts nothing.
        EnsureConnectionOpen();

        Queue? foundQueue = await _database.Table<Queue>()
            .Where(i => i.Type == queueName)
            .FirstOrDefaultAsync();

        switch (queueName)
        {                
            case nameof(FlitsmeisterTag):
                // At most one FlitsmeisterTag queue row is inserted. If one already exists, the
                // call returns without change.
                if (foundQueue is not null)
                    return;

                var queue = new Queue
                {
                    Type = queueName,
                    TableName = queueName,
                    Availability = DevicePlatform.macOS,
                };

                await _database.InsertAsync(queue);
                break;
        }
    }

    /// <summary>
    /// Declared async void, so callers cannot await the delete or observe its exceptions. The
    /// change event is raised only after the delete completes.
    /// </summary>
    public async void DeleteTag(FlitsmeisterTag? tag)
    {
        _ = await _database.DeleteAsync(tag);
        FlitsmeisterTagChanged?.Invoke(this, new FlitsmeisterTagChangedEventArgs(EntryState.Deleted));
    }

    #region Membership
    /// <summary>
    /// Returns the full names of members whose FlitsmeisterTagID belongs to a non-deleted tag
    /// linked to Event.Guid. Names are ordered by FirstName and joined with "', '".
    /// </summary>
    public async Task<string?> GetDisplayNamesFromMembersSubscribedToEventAsync(string eventTagName)
    {

        var eventTag = await _database.Table<EventTag>().Where(i => i.EventRowGuid == Event.Guid).ToListAsync();
        var flitsmeisterTags = new List<FlitsmeisterTag>();
        var members = new List<Member>();

        foreach (EventTag tag in eventTag)
            flitsmeisterTags.AddRange(await _database
                .Table<FlitsmeisterTag>()
                .Where(i => i.Deleted == 0 && i.RowGuid == tag.FlitsmeisterTagRowguid)
                .ToListAsync());

        members.AddRange([.. await _database.Table<Member>().ToListAsync()]);

        // Members without a positive tag id are dropped first, so the cast to int in the next step
        // only sees set values.
        members = members.Where(i => i.FlitsmeisterTagID > 0).ToList();

        List<Member> intermediateResult = members.Where(i => flitsmeisterTags.Select(j => j.idTag).ToList().Contains((int)i.FlitsmeisterTagID!)).ToList(); // heel lelijk... maar wel werkend.

        // With two members the result reads A', 'B. There are no outer quotes, and the result is
        // an empty string when nobody matches.
        string result = string.Join("', '", intermediateResult
            .OrderBy(i => i.FirstName)
            .Select(i => i.GetFullName()));

        return result;
    }
    #endregion

    #region LoadingFunctions

    /// <summary>
    /// Method for loading data synchroniously, so you don't need Async overheads for simpeler calls which would pause the main thread anyway for the caller.
    /// </summary>
    /// <typeparam name="T">Model to load</typeparam>
    /// <param name="query">Optional: sql query to use for Where clause</param>
    /// <returns></returns>
    public List<T>? LoadSynchronous<T>(string? query = null) where T : DatabaseModelBase, new()
    {
        // Blocks on the sqlite-net async calls through GetAwaiter().GetResult(). Without a query,
        // all rows are returned ordered by Name. With a query, the string is run as the complete
        // SQL statement. An empty result becomes null.
        List<T>? result;
        if (query is null)
        {
            result = _database.Table<T>()
                .OrderBy(i => i.Name)
                .ToListAsync().GetAwaiter().GetResult();
        }
        else
        {
            result = _database.QueryAsync<T>(query).GetAwaiter().GetResult();
        }
        return result.Count > 0 ? result : null;
    }

    /// <summary>
    /// Returns every member, or null when the table is empty, so callers must handle null rather
    /// than an empty list.
    /// </summary>
    public async Task<List<Member>?> GetAllMembersAsync()
    {
        EnsureConnectionOpen();
        var result = await _database.Table<Member>()
            .ToListAsync();

        return result.Count > 0 ? result : null;
    }

    /// <summary>
    /// Returns every section ordered by Shortname, or null when there are none.
    /// </summary>
    public async Task<List<Section>?> GetAllSectionsAsync(string? query)
    {
        EnsureConnectionOpen();
        var result = await _database.Table<Section>()
            .OrderBy(i => i.Shortname)
            .ToListAsync();

        return result.Count > 0 ? result : null;
    }

    /// <summary>
    /// Gets all Active AttendanceStatusTypes.
    /// </summary>
    /// <returns>null if no results are found.</returns>
    public async Task<IEnumerable<AttendanceStatusType>?> GetAttendanceStatusTypesAsync()
    {
        // Every AttendanceStatusType row is returned, ordered by Name. No availability or active
        // filter is applied here.
        EnsureConnectionOpen();
        var results = await _database.Table<AttendanceStatusType>()
            .OrderBy(f => f.Name)
            .ToListAsync();

        return results.Count != 0 ? results : null;
    }

    public async Task<Event?> GetEventByIdAsync(Guid eventId)
    {
        // Returns the event with this RowGuid, or null when none exists.
        EnsureConnectionOpen();
        var result = await _database.Table<Event>().
            Where(i => i.RowGuid == eventId).
            FirstOrDefaultAsync();

        return result;
    }

    #endregion

    // Implementation by https://en.wikipedia.org/wiki/Luhn_algorithm
    public static long RunLuhnChecksum(long creditCardNumber)
    {
        // Only values above 111121100 are processed. Anything at or below it returns 0. The first
        // 13 characters of the decimal text are read as digits, so the number is expected to have
        // at least 13 digits.
        if (creditCardNumber > 9999 + 111111101)
        {
            var stringRepresentation = creditCardNumber.ToString();

            var sum = 0;
            for (var i = 0; i < 13; i++)
            {
                var digit = int.Parse(stringRepresentation[i].ToString());
                if (digit > 9)
                    throw new Exception();

                // isEven is true for odd indexes 1, 3, 5 and so on, and those digits are added
                // unchanged. Indexes 0, 2, 4 and so on go through DoubleDigit.
                var isEven = i % 2 != 0;
                sum += isEven ? digit : DoubleDigit(digit);
            }

            int? checkDigit = LastDigit(sum);
            // The check digit is appended by multiplying the input by 10 and adding it. An input
            // ending in 1234 with check digit 7 returns a value ending in 12347.
            return creditCardNumber * 10 + (int)checkDigit;

            // Computes (digit × 2) mod 10 plus digit / 9 with integer division. For example, 7
            // gives 4 + 0 = 4 and 9 gives 8 + 1 = 9.
            static int DoubleDigit(int digit)
                => (digit * 2) % 10 + digit / 9;

            // Gives (10 − sum % 10) % 10. For sum 43 that is 7, and for sum 40 it is 0, so a
            // single check digit is appended.
            static int? LastDigit(int someNum)
                => (10 - someNum % 10) % 10;
        }
        return 0;
    }

    /// <summary>
    /// Creates a random location for a legitimation image and a new <see cref="AzureUpload"/> object that Handles the upload.
    /// </summary>
        /// <param name="legitimationImage"></param>
    /// <returns>The ImageSource location if data is found. Else null.</returns>
    public async Task<string?> GetNewLegitimationImageLoaction(string? legitimationImage)
    {
        // A null or empty path returns null before any file is opened.
        if (string.IsNullOrEmpty(legitimationImage))
        {
            return null;
        }

        var boundariesCharacters = "abcdefghijklmnopqrstuvwxyz";
        Stream nStream = File.OpenRead(legitimationImage);
        var id = "";
        // The blob name is a random number below 999999999 followed by the first letter of
        // boundariesCharacters, which is always "a". An example is 123456789a.
        var blobDescription = new BlobDescription(nStream, new Random().Next(999999999).ToString() + boundariesCharacters.First());
        try
        {
            // A managed-identity token is fetched for every upload and passed to
            // UploadToAzureFilesystemAsync together with the open file stream.
            var tokenCredential = await WebAPICallHelpers.GetManagedTokenAzureCredentialAsync(WebAPICallHelpers.TokenStorageContainers.tokens, WebAPICallHelpers.TokenFiles.default_token);
            await WebAPICallHelpers.UploadToAzureFilesystemAsync(tokenCredential, blobDescription);

        }
        catch (Exception e)
        {
            // Any failure in getting the token or uploading is shown to the user as an alert and
            // returns null instead of throwing.
            await Shell.Current.DisplayAlert(BrivevioLocalResources.ExceptionOccuredTitle, $"{BrivevioLocalResources.ExceptionMessage}: {e.Message}", BrivevioLocalResources.Oke);
            return null;
        }
        finally
        {
            // The file stream is disposed in both the success and the failure path.
            await nStream.DisposeAsync();
        }

        return blobDescription.RandomName;
    }

    /// <summary>
    /// Upsert keyed on RemoteSchema. A new schema inserts the whole model. An existing row only has
    /// LastSync copied onto it, and its other fields are kept.
    /// </summary>
    public async Task UpdateOrInsertSynchronizeHistoryModelAsync(SynchronizeHistoryModel model)
    {
        EnsureConnectionOpen();
        SynchronizeHistoryModel? foundModel;
#pragma warning disable CA1305 // Specify IFormatProvider
#pragma warning disable CA1310 // Specify StringComparison for correctness
        foundModel = await _database.Table<SynchronizeHistoryModel>()
            .Where(i => i.RemoteSchema == model.RemoteSchema)
            .FirstOrDefaultAsync();
#pragma warning restore CA1310 // Specify StringComparison for correctness
#pragma warning restore CA1305 // Specify IFormatProvider

        if (foundModel is null)
        {
            await _database.InsertAsync(model);
        }
        else
        {
            foundModel.LastSync = model.LastSync;
            await _database.UpdateAsync(foundModel);
        }
    }

    public async Task<DateTime?> GetLastSynchronizeTime()
    {
        EnsureConnectionOpen();

        // Reads the history row for the current Schema.Value. Returns null when that schema has
        // never been synchronized.
        SynchronizeHistoryModel? foundModel = await _database.Table<SynchronizeHistoryModel>().Where(i => i.RemoteSchema == Schema.Value).FirstOrDefaultAsync();
        if (foundModel is null)
            return null;

        return foundModel.LastSync;
    }

    #region Add Event
    /// <summary>
    /// Searches the Contributions Database for <see cref="EventObjectBundle"/>s which match a given member.
    /// </summary>
    /// <param name="member"></param>
    /// <returns></returns>
    public async Task<IEnumerable<EventObjectBundle>?> GetContributionsBundleForMemberAsync(Member member)
    {
        // Turns each of the member's attendance rows whose ImmutableEventName contains
        // "Contributie" into an EventObjectBundle. Returns null rather than an empty list when
        // none exist.
        EnsureConnectionOpen();

        var result = await _database.Table<Attendance>().
            Where(i => i.MemberRowGuid == member.RowGuid &&
                       i.ImmutableEventName.Contains("Contributie")).ToListAsync();

        List<EventObjectBundle>? bundledResult = [];

        foreach (Attendance? event1 in result)
        {
            // The member's section is the same on every pass, yet it is queried again for each
            // attendance row.
            var currentSection = await _database.Table<Section>().FirstOrDefaultAsync(i => i.RowGuid == member.SectionRowGuid);

            EventObjectBundle bundle = new(event1, currentSection);
            bundledResult.Add(bundle);
        }

        return bundledResult.Count > 0 ? bundledResult : null;
    }

    /// <summary>
    /// Gets the amount of months the member has paid contribution for.
    /// </summary>
    /// <param name="bundle"></param>
    /// <returns></returns>
    private async Task<IEnumerable<EventObjectBundle>> UpdateMemberBundleModel(MemberEventObjectBundle bundle)
    {
        // Sets bundle.CurrentYear and returns bundle.Events unchanged in every path. With no
        // section year fees, CurrentYear stays at the current calendar year.
        EnsureConnectionOpen();
        IEnumerable<EventObjectBundle>? contributionBundles = await GetContributionsBundleForMemberAsync(bundle.Member!);
        List<SectionYearFees> years = await GetAllSectionYearFeesForSection(bundle, DateTime.Now);
        bundle.CurrentYear = DateTime.Now.Year;

        if (years.Count < 1)
            return bundle.Events;

        // The last entry of years is taken as the oldest year, so this relies on
        // GetAllSectionYearFeesForSection returning years newest first.
        SectionYearFees oldestYear = years.Last();

        if (HasPayed(contributionBundles, oldestYear.Year))
        {
            bundle.CurrentYear = oldestYear.Year;
            return bundle.Events;
        }

        // When fees exist, CurrentYear ends as that last entry's Year whether or not HasPayed
        // returned true.
        bundle.CurrentYear = oldestYear.Year;

        return bundle.Events;
    }

    /// <summary>
    /// Gets all eventObjects for the correct fee for the given name.
    /// </summary>
    /// <param name="annualFees"></param>
    /// <param name="name"></param>
    /// <param name="sectionGroup"></param>
    /// <returns></returns>
    private async Task<List<EventObjectBundle>> GetEventsForTimeYear(IEnumerable<SectionYearFees> annualFees, string name, int sectionGroup)
    {
        // Returns one bundle for each fee year that has a SectionYearFees row. Years without a row
        // are skipped.
        EnsureConnectionOpen();
        var bundledResult = new List<EventObjectBundle>();
        foreach (var item in annualFees)
        {
            // The base event is looked up by name on every pass. If several events share the name,
            // the first one returned is used.
            var baseEvent = (await _database.Table<Event>().Where(i => i.Name == name).ToListAsync()).FirstOrDefault();
            // sectionGroup 0 filters on SectionRowGuid, and any other value filters on
            // AgeGroupRowGuid. Only those two fixed column names are put into the SQL text, and
            // the year and GUID are passed as parameters.
            var result = (await _database.QueryAsync<EventObjectBundle>($@"
            SELECT * FROM SectionYearFees
            WHERE Year = ?
            AND {(sectionGroup == 0 ? "SectionRowGuid" : "AgeGroupRowGuid")} = ?",
            item.Year, sectionGroup == 0 ? item.SectionRowGuid : item.AgeGroupRowGuid)).FirstOrDefault();

            if (result is null)
                continue;

            result.SectionObject = null;
            result.BaseEvent = baseEvent;
            result.Year = item.Year;

            bundledResult.Add(result);
        }

        return bundledResult;
    }

    /// <summary>
    /// Gets the default eventObject from the correct group.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="nAnnualFees"></param>
    /// <param name="sectionGroup"></param>
    /// <returns></returns>
    private async Task<List<EventObjectBundle>> GetDefaultEvent(string name, IEnumerable<SectionYearFees> nAnnualFees, int sectionGroup)
    {
        // Base events must match the name, have a non-empty currency, be yearly contributions and
        // have an EventYear earlier than the smallest fee year.
        var timeYears = nAnnualFees.Select(i => i.Year).ToList();
        // A member does not always neccesarily contain a section. A contribution event is expected to have minimum a year contribution.
        Expression<Func<Event, bool>>? selector = e => (e.Name == name && e.AmountCurrency != null && e.AmountCurrency != "" && e.IsYearlyContribution == true && e.EventYear != null && e.EventYear < timeYears.Min());

        // Group 1 also requires an age-group-only fee, group 2 a section-only fee, and group 3
        // neither. Group 0 and any other value keep the base filter.
        switch (sectionGroup)
        {
            case 0: break;
            case 1:
                // Members who are in the 14 years and up group and above pay the eventual group contribution.
                selector = e => (e.Name == name && e.AmountCurrency != null && e.AmountCurrency != "" && e.IsYearlyContribution == true && e.EventYear != null && e.EventYear < timeYears.Min() && e.AgeGroupFee == true && e.SectionFee == false);
                break;
            case 2:
                selector = e => (e.Name == name && e.AmountCurrency != null && e.AmountCurrency != "" && e.IsYearlyContribution == true && e.EventYear != null && e.EventYear < timeYears.Min() && e.AgeGroupFee == false && e.SectionFee == true);
                break;
            case 3:
                selector = e => (e.Name == name && e.AmountCurrency != null && e.AmountCurrency != "" && e.IsYearlyContribution == true && e.EventYear != null && e.EventYear < timeYears.Min() && e.AgeGroupFee == false && e.SectionFee == false);
                break;
        }

        var baseEvent = await _database.Table<Event>().Where(selector).ToListAsync();
        // For every fee year, SectionYearFees rows are loaded for the first base event's
        // EventYear, and the first one is wrapped. The wrapper keeps the fee entry's own Year as
        // its label. The list therefore has one entry per fee year, and an entry is null when that
        // query finds no rows.
        var result = nAnnualFees.Select(item => _database.Table<SectionYearFees>().Where(i => i.Year == baseEvent.FirstOrDefault()!.EventYear).ToListAsync().GetAwaiter().GetResult()
                .Select(j => new EventObjectBundle { SectionObject = null, SectionYearFees = j, BaseEvent = baseEvent.FirstOrDefault(), IsGeneric = false, Year = item.Year })
                .FirstOrDefault())
            .ToList()!;

        return result;
    }
    #endregion

    /// <summary>
    /// Marks rather than removes: only WannabeBrivevioDeletedDateTime is set before SaveMember, so
    /// the row remains. Being async void, the save cannot be awaited by the caller.
    /// </summary>
    public async void MarkAsDeleted(Member member)
    {
        member.WannabeBrivevioDeletedDateTime = DateTime.Now;
        await SaveMember(member);
    }


    private async Task<bool> IsMatchingTagInDatabaseAsync(FlitsmeisterTag incomingTag)
    {
        EnsureConnectionOpen();

        // FindAsync looks up by primary key, so idTag is used here as the tag's key.
        FlitsmeisterTag? tag = await _database.FindAsync<FlitsmeisterTag>(incomingTag.idTag);
        return tag is not null;
    }

    #region FotoGallery

    /// <summary>
    /// One archive row per ImageLocation: a location that is already stored is not inserted again.
    /// </summary>
    public async Task InsertPictureArchive(string imageLocation)
    {
        EnsureConnectionOpen();
        PictureArchive? existing = await _database.Table<PictureArchive>()
            .Where(i => i.ImageLocation == imageLocation)
            .FirstOrDefaultAsync();

        if (existing is not null)
            return;

        var picture = new PictureArchive
        {
            ImageLocation = imageLocation,
        };

        _ = await _database.InsertAsync(picture);
    }

    public void PicturesToDelete(List<string>? cachedFiles)
    {
        EnsureConnectionOpen();

        if (cachedFiles is null)
            return;

        var visitedFiles = new HashSet<string>();
        foreach (string? file in cachedFiles)
        {
            visitedFiles.Add(file);
            var temp = _database.Table<PictureArchive>().Where(i => i.ImageLocation.Equals(file)).CountAsync().GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// Returns archive rows whose ImageLocation is not in cachedFiles, blocking until the query
    /// finishes. An empty list returns every row, and a null list returns null.
    /// </summary>
    public List<PictureArchive>? PicturesToLoad(List<string>? cachedFiles)
    {
        EnsureConnectionOpen();

        return cachedFiles != null ? _database.Table<PictureArchive>().Where(i => !cachedFiles.Contains(i.ImageLocation)).ToListAsync().GetAwaiter().GetResult() : null;
    }
    #endregion

    /// <summary>
    /// Wrapper for aquiring the queue
    /// </summary>
    /// <param name="queueName"></param>
    /// <returns></returns>
    public async Task<int> GetQueueAmountAsync(string queueName)
    {
        // Counts queue rows whose Type equals queueName, matched exactly.
        return await _database.Table<Queue>().Where(i => i.Type == queueName).CountAsync();
    }

    /// <summary>
    /// Deletes all queue objects of the specified <paramref name="queueName"/>.
    /// </summary>
    /// <param name="queueName"></param>
    /// <returns>The amount of deleted queue objects, 0 when the deletion failed.</returns>
    public async Task<int> DeleteQueueObjectsAsync(string queueName)
    {
        // A return value of 0 can mean that no rows matched or that the delete threw. Errors are
        // logged rather than passed to the caller.
        try
        {
            return await _database.Table<Queue>().Where(i => i.Type == queueName).DeleteAsync();
        }
        catch (Exception e)
        {
            LoggerExtensions.LogError(_Log, e, "");
            return 0;
        }
    }

    /// <summary>
    /// Clears the mailbox queue and the queue.
    /// </summary>
    /// <returns></returns>
    public async Task ClearQueuesAsync()
    {
        // Deletes every row from both MailboxQueue and Queue. The combined count is only used in
        // the debug log message.
        int amount = await _database.DeleteAllAsync<MailboxQueue>();
        amount += await _database.DeleteAllAsync<Queue>();

        if (_Log.IsEnabled(LogLevel.Debug))
            LoggerExtensions.LogDebug(_Log, "Mailbox queue is cleared from: {amount} of messages.", amount);
    }

}
#pragma warning restore CS1591
