/*
 * Runs a delta sync of members. After base initialization, and only in multidevice mode, it gets
 * each member's changed date from the database API. It asks per member whether a newer record
 * exists, and for each newer one loads the member and requests its object. Start and multidevice
 * logging follow the SaveLogs setting, and any exception ends the sync and is logged.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using System.Text.Json;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        public async Task ExecuteDeltaSync()
        {
            string debugString = "[DEBUG DeltaSyncClient.ExecuteDeltaSync] ";

            try
            {
                Settings settings = new Settings();
                if (settings.GetBoolSetting(Settings.SaveLogs))
                {
                    Logger logger = new PrinoVex.Logger();
                    logger.WriteToLog(debugString + "Start delta sync.");
                }

                // Initialization runs before MultiDevice is read, so the mode check sees its
                // result.
                string baseUri = await base.Initialize();

                if (settings.GetBoolSetting(Settings.SaveLogs))
                {
                    Logger logger = new PrinoVex.Logger();
                    logger.WriteToLog(debugString + "Multidevice is : " + MultiDevice);
                }
                if (MultiDevice)
                {
                    List<MemberChangedDateResponse> members = await DbApi.GetMembersChangedDates();
                    /*Check members to update*/
                    foreach (MemberChangedDateResponse member in members) {
                        IsNewerRecordResponse response = await CheckIsMemberNewer(member);
                        if (response.IsNewerRecord)
                        {
                            // The member is fetched by its MemberId to obtain the Id that
                            // GetMemberObject takes.
                            Member memberToUpdate = await DbApi.GetMemberByParameter(member.MemberId);
                            await GetMemberObject(memberToUpdate.Id);
                            //ZaldaVex Receiver will handle post which will update info, do not update here!
                            response = null;
                        }
                    }

                }
            }
            catch (Exception err)
            {
                // Error logging ignores the SaveLogs setting, and a failure while logging is
                // swallowed so the method never throws.
                try
                {
                    Logger logger = new Logger();

                    logger.WriteToLog(debugString + " [ERROR " + err.GetType() +"] : " + err.Message.ToString());
                }
                catch
                {
                    // Fail silently
                }
            }
        }
    }
}
