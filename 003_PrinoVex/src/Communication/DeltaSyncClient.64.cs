/*
 * Runs one differential synchronisation pass against the sync server. It first parses the locally
 * stored list of modified members into id/date pairs, then checks that the server is reachable,
 * reads and clears the pending deleted-member ids, and posts them with the last synchronisation
 * point. The JSON reply is compared with the parsed local list and the local member table. Its
 * results are handed to the shared DeltaSynchronization.Instance: queued member ids plus
 * command-queue, modified-member and sym-partner result sets. All state lives in resourceManager
 * keys, the database view and that singleton.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Communication.Models.SyncServer;
using PrinoVex.Database;
using PrinoVex.Database.CommandTypes;
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using static PrinoVex.Communication.DeltaSynchronization;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        public async Task PerformDifferentialSyncAsync()
        {
            try
            {
                List<MemberChangedDateResponse> membersChanged = new List<MemberChangedDateResponse>();
                // The text is read as a run of records, each an id followed by a date, split by
                // the separator characters below; "12=2024-01-05;\r\n" gives Id "12" and
                // DateModified "2024-01-05".
                string rs = await resourceManager.Read("ModifiedMembers");
                // Any of these ends a field, so neither an id nor a date can itself contain a
                // space, '=', ';' or line break.
                List<char> exceptionChars = new List<char>() { ' ', '=', ';', '\r', '\n' };
                int index = 0;
                int count = 0;
                int length = rs.Length;

                while (index < length)
                {
                    MemberChangedDateResponse member = new MemberChangedDateResponse();

                    //split at space
                    while (index < length && exceptionChars.Contains(rs[index])) { index++; }

                    while (index < length && !exceptionChars.Contains(rs[index]))
                    {
                        // Characters are appended while another one follows. The last character of
                        // the whole text is kept only when its index exceeds the separator count
                        // (5): in "12=2024-01-05" the final '5' at index 12 is kept, while in "7"
                        // alone the character at index 0 is dropped.
                        if (index + 1 < length)
                        {
                            member.Id += rs[index];
                            index++;
                        }
                        else if(index > exceptionChars.Count && index == length -1)
                        {
                            member.Id += rs[index];
                            index++;
                        }
                        else
                        {
                            index++;
                        }
                    }
                    while (index < length && exceptionChars.Contains(rs[index])) { index++; }

                    // The date field follows the same end-of-text rule as the id field above.
                    while (index < length && !exceptionChars.Contains(rs[index]))
                    {
                        if(index + 1 < length)
                        {
                            member.DateModified += rs[index];
                            index++;
                        }
                        else if (index > exceptionChars.Count && index == length - 1)
                        {
                            member.DateModified += rs[index];
                            index++;
                        }
                        else
                        {
                            index++;
                        }
                    }
                    while (index < length && exceptionChars.Contains(rs[index])) { index++; }

                    //skip ;
                    while (index < length && (rs[index] == ' ' || rs[index] == ';' || rs[index] == '\r' || rs[index] == '\n')) { index++; }

                    // A record is added even when its fields came out empty, for example when the
                    // text holds only separators.
                    membersChanged.Add(member);
                    count++;
                }

                Result serverResult = await SyncServerHandler.CheckIfServerIsAvailable();
                // When the server is not reachable, SynchronizationTimeLoop is set to one hour
                // before local now and the pass stops before the deleted-member list is touched.
                if (serverResult.Succeeded == false)
                {
                    await resourceManager.Write("SynchronizationTimeLoop", DateTime.Now.AddHours(-1).ToString());
                    return;
                }

                string lastSynchronizationDateStr = await resourceManager.Read("SynchronizationDate");
                // With no stored sync point, tick zero (the earliest DateTime) is sent, formatted
                // by ToString with the current culture.
                if (lastSynchronizationDateStr == string.Empty)
                {
                    lastSynchronizationDateStr = new DateTime(0).ToString();
                }

                DateTime currentSync = DateTime.UtcNow;

                string idOfDeletedMembers = await resourceManager.Read("DeletedMembers2");
                // The stored ids are cleared right after reading and before the post, so the next
                // pass starts from an empty list whatever this request returns.
                await resourceManager.Setup("DeletedMembers2");
                await resourceManager.Write("DeletedMembers2", string.Empty);

                int startTicks = Environment.TickCount;

                await LogEvent(MELogSeverityLevels.Info, "Start synchronisation of data");

                Parameter[] theParameters = new Parameter[2];
                theParameters[0] = new Parameter("@SynchronizationPoint", lastSynchronizationDateStr);
                // The ids read from DeletedMembers2 are sent under the @ChangedMemberIds name.
                theParameters[1] = new Parameter("@ChangedMemberIds", idOfDeletedMembers);

                string theResult = await SyncServerHandler.RequestPost(SyncServerCommands.BackupPerformDifferentialSync, theParameters);

                // An empty reply, or one containing "succeeded", is not parsed as SyncData; it is
                // logged as an error and nothing is queued.
                if (theResult == string.Empty || theResult.Contains("succeeded") == true)
                {
                    LogEvent("EasendSyncResultInconsistency", MELogSeverityLevels.Error, theResult);
                    return;
                }

                int endTicks = Environment.TickCount;
                // The tick span covers the post and the reply check, so the logged time is the
                // server round trip.
                await LogEvent(MELogSeverityLevels.Info, "Finished synchronisation of data (Time passed: " + MethodsMath.GetElapsedSeconds(startTicks, endTicks) + ")");

                SyncData syncDataResult = JsonConvert.DeserializeObject<SyncData>(theResult);

                // A server record is queued only when the local record with the same id is older:
                // local "7" dated 2024-01-01 against server "7" dated 2024-02-01 queues 7, while
                // equal dates queue nothing.
                foreach (MemberChangedDateResponse member in syncDataResult.ModifiedMembers)
                {
                    // DateTime.Parse uses the current culture; a date it cannot read throws into
                    // the catch below, so none of the three result sets is added.
                    DateTime memberModifiedDate = DateTime.Parse(member.DateModified);

                    for(int i = 0; i < membersChanged.Count; i++)
                    {
                        // Only the first local record with a matching id is compared; ids that are
                        // absent from the parsed local list are never queued here.
                        if (membersChanged[i].Id == member.Id)
                        {
                            DateTime innerMemberModifiedDate = DateTime.Parse(membersChanged[i].DateModified);
                            if(innerMemberModifiedDate < memberModifiedDate)
                            {
                                DeltaSynchronization.Instance.AddModifiedMemberId(MethodsConversion.ToInt64(member.Id));
                            }

                            break;
                        }
                    }
                }

                // Local members from the SelectMembers view are used only to test which sym
                // partners are already known.
                List<Member> members = databaseManager.ObjectFromDatabaseView<List<Member>>("SelectMembers");
                List<Member> snackBarsymmembers = new List<Member>();

                if (syncDataResult.SymPartners != null)
                {
                    foreach (SymPartner theSymMember in syncDataResult.SymPartners)
                    {
                        bool foundMember = false;

                        foreach (Member theLocalMember in members)
                        {
                            if (theSymMember.MemberId == theLocalMember.Id)
                            {
                                foundMember = true;
                                break;
                            }
                        }

                        // Each partner without a local member of the same id yields one new
                        // Member, so a partner listed twice is added twice.
                        if (foundMember == false)
                        {
                            Member theMember = new Member();
                            theMember.Id = theSymMember.MemberId;
                            theMember.Barcode = theSymMember.MemberBarcode;
                            theMember.MembershipNrKey = theMember.MembershipNrKey.ToString();
                            theMember.MembershipNr = theSymMember.MemberMembershipNr;
                            theMember.Firstname = theSymMember.MemberFirstname;
                            theMember.Lastname = theSymMember.MemberLastname;
                            theMember.BirthDate = theSymMember.MemberBirthDate;

                            snackBarsymmembers.Add(theMember); ;
                        }
                    }
                }

                // The no-name entry is appended after the partners on every pass that reaches
                // here, even when SymPartners is null.
                Member theNoNameMember = new Member();
                theNoNameMember.Firstname = Resources.DataStore.NoName;
                snackBarsymmembers.Add(theNoNameMember);

                // CommandQueues and ModifiedMembers are handed over exactly as the server sent
                // them, unlike SymPartners, which carries only the list built above.
                DeltaSynchronization.Instance.AddResult(SyncDataTypes.CommandQueues, syncDataResult.CommandQueues);
                DeltaSynchronization.Instance.AddResult(SyncDataTypes.ModifiedMembers, syncDataResult.ModifiedMembers);
                DeltaSynchronization.Instance.AddResult(SyncDataTypes.SymPartners, snackBarsymmembers);
            }
            catch (Exception ex)
            {
                // Exceptions are logged by message only and not rethrown, so a caller cannot tell
                // a failed pass from a completed one.
                LogEvent("SyncClient", MELogSeverityLevels.Exception, ex.Message);
            }
        }
    }
}
