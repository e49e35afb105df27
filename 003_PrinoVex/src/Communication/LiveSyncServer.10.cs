/*
 * Runs the sync link between a client and a server. ConnectClient sends a connection request.
 * SendData sends any object as one UTF-8 JSON message over TLS and then closes the connection.
 * RiffleDataAsync applies one received request to the local database and answers it.
 * RiffleDataAsync does not take the payload from its argument: each case reads a model already
 * placed on a property of App.Engine.SyncExecute, so the caller must fill that property for the
 * named request first. A successful request also has its sync id stored through SetSyncUUID, and
 * every path ends in a SendData reply named Response_ plus the request name.
 */
using PrinoVex.Client.Helpers;
using PrinoVex.Communication.Extensions;
using PrinoVex.Communication.Models;
using PrinoVex.Controllers;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        /// <summary>
        /// Acts only when the shared request's Request value is Synchronization; any other value
        /// returns without sending anything. The method contains no await, so although it returns a
        /// Task it runs to completion on the calling thread.
        /// </summary>
        public async Task ConnectClient()
        {
            switch (App.Engine.Parameter._RequestLiveSyncClientConnect.Request)
            {
                case "Synchronization":
                    // RunManager is created here only to read the stored DatabaseVersion value,
                    // typed as a string, so it can travel with the request.
                    RunManager manager = new RunManager();
                    // The shared request object on App.Engine.Parameter is changed in place. The
                    // identification and version therefore stay set on it after this call and are
                    // seen by any later reader of that object.
                    App.Engine.Parameter._RequestLiveSyncClientConnect.ClientSystemIdentification = App.Engine.Account.Identification;
                    App.Engine.Parameter._RequestLiveSyncClientConnect.VersionNumber = manager.Get<string>("DatabaseVersion");
                    // The whole parameter object is serialized and sent. Because SendData closes
                    // the connection afterwards, this request is the only message on it.
                    SendData(App.Engine.Parameter._RequestLiveSyncClientConnect);
                    break;
            }
        }

        /// <summary>
        /// Sends one message per connection. It wraps the stream of Client in TLS, writes the JSON
        /// text of FinalData, and then closes both the TLS stream and Client. A second call needs
        /// Client to be connected again first; otherwise getting its stream throws, and the catch
        /// block below reports it. Exceptions never leave this method, so callers cannot tell from
        /// the call itself whether the data went out.
        /// </summary>
        public void SendData(object FinalData)
        {
            try
            {
                using SslStream Stream = new(Client.GetStream(), false, Client_Validation);
                // The literal * is passed as the target host name. Whether the server's
                // certificate is accepted is decided by the Client_Validation callback given to
                // the SslStream constructor above. Authentication must finish before Write,
                // because the stream cannot carry data until the handshake is done.
                Stream.AuthenticateAsClient("*");
                // Newtonsoft serializes the object's public members with default settings. No
                // length prefix or terminator is added, so the receiver knows where the message
                // ends only because the stream is closed right after the write.
                byte[] buffer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(FinalData));

                // The whole buffer is written in one call. For large objects this is still one
                // message, and its size is limited only by memory.
                Stream.Write(buffer);
                // The stream is closed before Client. Because the SslStream was built with
                // leaveInnerStreamOpen set to false, closing it also closes the inner network
                // stream; closing Client afterwards then releases the connection itself.
                Stream.Close();
                Client.Close();
            }
            catch (Exception Ex)
            {
                // The exception details are not kept. Only a fixed marker is appended, and because
                // += adds to the existing text, every failed send makes Systems.AdministratieTaken
                // longer.
                Systems.AdministratieTaken += "\nSendDataException\n";

                // The status message is passed to App.Engine.Dispatcher because SendData can run
                // on a background thread, while ShowMessageOnScreen has to run where the
                // dispatcher executes its work.
                App.Engine.Dispatcher.Dispatch(() =>
                {
                    ShowMessageOnScreen($"Status: {Systems.AdministratieTaken}");
                });
            }
        }

        /// <summary>
        /// Stores a sync id in the ClientUUId table through raw SQL in one of two ways. With
        /// ExistingData true, it adds the id as a new row only if no row holds it yet. With the
        /// default false, it overwrites the id on every existing row. Either way it reports true,
        /// so the return value carries no information about what was written.
        /// </summary>
        public bool SetSyncUUID(string SyncUUID, bool ExistingData = false)
        {
            if (ExistingData)
            {
                // Single quotes in the id are doubled before it goes inside the SQL string
                // literal, so ab'c becomes ab''c. The query yields 1 when the id already appears
                // in the SyncUUID column and 0 when it does not, and this is read back as a bool.
                bool ClientUUIdExists = App.Engine.SyncExecuter.Command<bool>("SELECT CASE WHEN '" + CommonExtension.Reader(SyncUUID?.Replace("'", "''")) + "' IN (SELECT SyncUUID FROM ClientUUId) THEN 1 ELSE 0 END;");

                if (!ClientUUIdExists)
                {
                    // A row is inserted only when the lookup found no match. Calling again with an
                    // id that is already stored therefore adds no duplicate row.
                    App.Engine.SyncExecuter.Create(new ClientUUId { SyncUUID = SyncUUID });
                }
            }
            else
            {
                // The UPDATE has no WHERE clause, so every row of ClientUUId gets the new id. If
                // the table has no rows yet, nothing is stored; only the ExistingData path inserts
                // a row.
                App.Engine.SyncExecuter.Command($"UPDATE ClientUUId SET SyncUUID = '{SyncUUID?.Replace("'", "''")}'");
            }

            return true;
        }

        /// <summary>
        /// Applies one received request by its Request name and replies to the peer. Most cases
        /// upsert a model staged on App.Engine.SyncExecute; a few first look up the stored row by a
        /// key and copy chosen fields onto it. A case that finishes without throwing reports
        /// Succeeded, and the stored sync id is then updated. Any exception becomes a Failed reply
        /// that carries the exception text.
        /// </summary>
        private async Task RiffleDataAsync(ClientServerRequest RequestReceived)
        {
            // Stays empty unless a case sets it. An empty value, like Failed, makes the code after
            // the switch send the Failed reply.
            string ReportToClient = string.Empty;

            // Filled only in the catch block with the exception's diagnostic text, which becomes
            // the fourth argument of the failure reply.
            string ErrorWho = string.Empty;

            try
            {
                // Each case name must match the sender's request name exactly, since switch on a
                // string compares with case sensitivity. A name that matches no case falls to the
                // default branch.
                switch (RequestReceived.Request)
                {
                    // Replaces the shooter's child data rather than merging it. The child rows for
                    // this shooter in four tables are deleted, the received lists are written
                    // back, the lookup and date fields are adjusted, and the shooter record itself
                    // is saved last.
                    case "UpdateShooterDataModel":
                        // The shooter's ShooterUID comes from the staged
                        // DbDynamicShooterDataModel. All four deletes must run before the inserts
                        // below; otherwise rows that were received again would sit next to their
                        // old copies.
                        await App.Engine.SyncExecute.ActiveMemberships.ExecuteDeleteAsync(m => m.ShooterUID == App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ShooterUID);
                        await App.Engine.SyncExecute.MemberCategory.ExecuteDeleteAsync(m => m.ShooterUID == App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ShooterUID);
                        await App.Engine.SyncExecute.WeaponPermissions.ExecuteDeleteAsync(m => m.ShooterUID == App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ShooterUID);
                        await App.Engine.SyncExecute.WeaponStorageBlockages.ExecuteDeleteAsync(m => m.ShooterUID == App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ShooterUID);

                        // A null list skips the insert. After the deletes above, a null list
                        // therefore leaves the shooter with no rows in that table, exactly as an
                        // empty list does.
                        if (App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.WeaponPermissions != null)
                        {
                            await App.Engine.SyncExecute.WeaponPermissions.AddRangeAsync(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.WeaponPermissions);
                        }

                        if (App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.WeaponStorageBlockages != null)
                        {
                            await App.Engine.SyncExecute.WeaponStorageBlockages.AddRangeAsync(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.WeaponStorageBlockages);
                        }

                        if (App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.ActiveMemberships != null)
                        {
                            // Each membership is rebuilt with ShooterUID taken from the shooter,
                            // not from the received item. A membership that carries another UID,
                            // or none, is still attached to this shooter.
                            foreach (ActiveMemberships Memberships in App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.ActiveMemberships)
                            {
                                await App.Engine.SyncExecute.ActiveMemberships.AddOrUpdate(new ActiveMemberships
                                {
                                    ShooterUID = App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ShooterUID,
                                    Name = Memberships.Name,
                                    Date = Memberships.Date,
                                    PaymentValue = Memberships.PaymentValue,
                                    PaymentSchemeDate = Memberships.PaymentSchemeDate
                                });
                            }
                        }

                        if (App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.MemberCategory != null)
                        {
                            // Only MemberCategoryID is copied from each received category.
                            // Together with the forced ShooterUID, this is the whole saved row.
                            foreach (MemberCategory MemberCategory in App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.MemberCategory)
                            {
                                await App.Engine.SyncExecute.MemberCategory.AddOrUpdate(new MemberCategory
                                {
                                    ShooterUID = App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ShooterUID,
                                    MemberCategoryID = MemberCategory.MemberCategoryID
                                });
                            }
                        }

                        // Checks that the shooter's profession text exists in the
                        // MemberProfessions lookup table. The shooter itself still stores its own
                        // Profession text when it is saved at the end of this case.
                        if (!string.IsNullOrEmpty(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.Profession))
                        {
                            MemberProfessions memberProfession = await App.Engine.SyncExecute.MemberProfessions.SingleOrDefaultAsync(m => m.MemberProfession == CommonExtension.Reader(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.Profession));

                            // A profession is added only when no row has the same MemberProfession
                            // value, so a name that is already stored is never duplicated or
                            // changed. SingleOrDefaultAsync throws if two stored rows share the
                            // value, and the catch block then reports Failed.
                            if (memberProfession == null)
                            {
                                memberProfession = new MemberProfessions
                                {
                                    MemberProfession = CommonExtension.Reader(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.Profession)
                                };

                                await App.Engine.SyncExecute.MemberProfessions.AddOrUpdate(memberProfession);
                            }
                        }

                        // Normalizes ActiveStartDate in two steps. A value that is 8 or 10
                        // characters long and parses as a date is rewritten with ToDutchDate. Then
                        // any value that does not parse at that point is cleared to null. Empty or
                        // null values are left untouched.
                        if (!string.IsNullOrEmpty(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ActiveStartDate))
                        {
                            DateTime Conversion;

                            // Only the length is checked here, not the layout. A 9-character value
                            // that parses is not reformatted; it is kept as it is if it parses,
                            // and a 10-character value that does not parse goes straight to the
                            // null check below. DateTime.TryParse uses the current culture, so
                            // whether a value parses depends on the device settings.
                            if (new int[] { 8, 10 }.Contains(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ActiveStartDate.Length) &&
                                DateTime.TryParse(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ActiveStartDate, out Conversion))
                            {
                                App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ActiveStartDate = Conversion.ToDutchDate();
                            }

                            // This runs on the value after any rewrite above. The output of
                            // ToDutchDate must itself parse under the current culture, or the
                            // field that was just reformatted is cleared here.
                            if (!DateTime.TryParse(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ActiveStartDate, out Conversion))
                            {
                                App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ActiveStartDate = null;
                            }
                        }

                        // ActiveEndDate follows the same rule as ActiveStartDate: reformat values
                        // of 8 or 10 characters that parse, then clear any value that does not
                        // parse.
                        if (!string.IsNullOrEmpty(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ActiveEndDate))
                        {
                            DateTime Conversion;

                            if (new int[] { 8, 10 }.Contains(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ActiveEndDate.Length) &&
                                DateTime.TryParse(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ActiveEndDate, out Conversion))
                            {
                                App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ActiveEndDate = Conversion.ToDutchDate();
                            }

                            if (!DateTime.TryParse(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ActiveEndDate, out Conversion))
                            {
                                App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ActiveEndDate = null;
                            }
                        }

                        // RegisterDate gets the same normalization, with one addition: when the
                        // value cannot be parsed, it is rebuilt from ActiveDate if that is set.
                        if (!string.IsNullOrEmpty(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.RegisterDate))
                        {
                            DateTime RegisterDateConversion;

                            if (new int[] { 8, 10 }.Contains(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.RegisterDate.Length) &&
                                DateTime.TryParse(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.RegisterDate, out RegisterDateConversion))
                            {
                                App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.RegisterDate = RegisterDateConversion.ToDutchDate();
                            }

                            if (!DateTime.TryParse(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.RegisterDate, out RegisterDateConversion))
                            {
                                App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.RegisterDate = null;

                                // ActiveDate is a nullable date, not text, so it can be formatted
                                // directly with ToDutchDate. The fallback applies only when
                                // RegisterDate is a non-empty value that fails to parse; an empty
                                // RegisterDate never reaches this point.
                                if (App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ActiveDate != null)
                                {
                                    App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.RegisterDate = ((DateTime)App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ActiveDate).ToDutchDate();

                                    // The stored shooter is loaded and its RegisterDate is saved
                                    // at once, apart from the full save below.
                                    // SingleOrDefaultAsync returns null when no stored shooter has
                                    // this ShooterUID, and setting RegisterDate on that null
                                    // throws, so the catch block reports Failed.
                                    Shooter ShooterRegisterDataContainer = await App.Engine.SyncExecute.Shooter.SingleOrDefaultAsync(m => m.ShooterUID == App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ShooterUID);

                                    ShooterRegisterDataContainer.RegisterDate = App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.RegisterDate;

                                    await App.Engine.SyncExecute.Shooter.AddOrUpdate(ShooterRegisterDataContainer);
                                }
                            }
                        }

                        // BirthDate follows the same two-step rule. It has no fallback, so a value
                        // that does not parse simply ends up null.
                        if (!string.IsNullOrEmpty(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.BirthDate))
                        {
                            DateTime BirthDateConversion;

                            if (new int[] { 8, 10 }.Contains(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.BirthDate.Length) &&
                                DateTime.TryParse(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.BirthDate, out BirthDateConversion))
                            {
                                App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.BirthDate = BirthDateConversion.ToDutchDate();
                            }

                            if (!DateTime.TryParse(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.BirthDate, out BirthDateConversion))
                            {
                                App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.BirthDate = null;
                            }
                        }

                        // The received shooter is saved only after all date fields are normalized.
                        // The stored row therefore holds either a reformatted date, the original
                        // text that already parsed, or null.
                        await App.Engine.SyncExecute.Shooter.AddOrUpdate(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter);

                        // Succeeded is reported whenever nothing above threw. The results of the
                        // individual AddOrUpdate calls are not checked.
                        ReportToClient = "Succeeded";
                        break;
                    case "AddTrainingSubmissionRange":
                        // Chooses one active training submission. It must either have a StartTime
                        // to EndTime window that includes the attendance date, or a Type
                        // containing open in any letter case. When several qualify, the one with
                        // the highest TrainingSubmissionId wins. When none qualify, SubmissionData
                        // is null.
                        TrainingSubmissions SubmissionData = App.Engine.SyncExecute.TrainingSubmissions.Where(
                            m => m.Active == true &&
                            (
                            (m.StartTime <= Convert.ToDateTime(App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance.Date) && m.EndTime >= Convert.ToDateTime(App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance.Date)) ||
                            m.Type.ToLower().Contains("open")
                            )).OrderByDescending(m => m.TrainingSubmissionId).FirstOrDefault();

                        // Hands the chosen submission to AddOrUpdateExistingTrainingSubmission.
                        // Its SuccesfulInsert flag decides whether a correspondent record is also
                        // written.
                        ExistingAttendance ExistingAttendanceResult = await App.Engine.SyncExecute.AttendanceExtend.AddOrUpdateExistingTrainingSubmission(SubmissionData);

                        if (ExistingAttendanceResult.SuccesfulInsert)
                        {
                            // Links the staged attendance's AttendanceId to the chosen submission.
                            // Most text fields pass through CommonExtension.Reader.
                            // CorrespondentId is the submission id written as text, and
                            // SubmittedAs comes from the shared _AllRanges parameter.
                            AttendanceCorrespondents AttendanceCorrespondents = new AttendanceCorrespondents
                            {
                                ClubId = SubmissionData.ClubId,
                                AttendanceId = App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance.AttendanceId,
                                Timestamp = CommonExtension.Reader(SubmissionData.Timestamp),
                                TargetTags = CommonExtension.Reader(SubmissionData.TargetTags),
                                RangeNumbers = CommonExtension.Reader(SubmissionData.RangeNumbers),
                                RangeNames = CommonExtension.Reader(SubmissionData.RangeNames),
                                TrainingSubmissionId = SubmissionData.TrainingSubmissionId,
                                SourceType = CommonExtension.Reader("TrainingSubmission"),
                                CorrespondentId = CommonExtension.Reader(SubmissionData.TrainingSubmissionId.ToString()),
                                AttendCorrespondence = CommonExtension.Reader(true),
                                SubmittedAs = CommonExtension.Reader(App.Engine.Parameter._LiveCommRaceAsignable._AllRanges)
                            };

                            await App.Engine.SyncExecute.AttendanceExtend.AddOrUpdateExistingAttendanceCorrespondent(AttendanceCorrespondents);
                        }

                        // Reported as Succeeded whether or not a correspondent was added, because
                        // a submission that was not newly inserted is not an error here.
                        ReportToClient = "Succeeded";
                        break;
                    case "AddAttendanceData":
                        // Checks the staged attendance's shooter for concurrent changes before
                        // writing. The attendance is added only when the report says there is
                        // none.
                        ConcurrentModificationReport CheckForConcurrentModification = await App.Engine.SyncExecute.ConcurrentModificationDetection.CheckForConcurrentModification(App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance.ShooterUID);

                        // The decision rests on the report text containing the exact lowercase
                        // phrase no concurrent modification. A report worded differently counts as
                        // a conflict.
                        if (CheckForConcurrentModification.ResultReport.Contains("no concurrent modification"))
                        {
                            // AddAttendanceData returns a bool, and that bool alone decides
                            // between Succeeded and Failed for this request.
                            bool Result = await App.Engine.SyncExecute.AttendanceExtend.AddAttendanceData(App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance.ShooterUID);

                            if (Result == true)
                            {
                                ReportToClient = "Succeeded";
                            }
                            else
                            {
                                ReportToClient = "Failed";
                            }
                        }

                        // When a concurrent modification was found, ReportToClient is still empty
                        // at this break. The request is then answered with the Failed reply that
                        // carries _LiveSyncServerConnectionRequestData, and no attendance is
                        // written.
                        break;
                    case "AddOrUpdateIntroduceeDataProcess":
                        // All nineteen staged introducee fields are passed by position, so their
                        // order must match the parameter list of AddOrUpdateIntroduceeDataProcess.
                        // The returned IntroduceeRegister is not inspected, and the case reports
                        // Succeeded if no exception occurs.
                        IntroduceeRegister IntroduceeData = await App.Engine.SyncExecute.Introducee.AddOrUpdateIntroduceeDataProcess(
                            App.Engine.SyncExecute.Introducee.DbRegisterIntroduceeDataModel.FirstName,
                            App.Engine.SyncExecute.Introducee.DbRegisterIntroduceeDataModel.MiddleName,
                            App.Engine.SyncExecute.Introducee.DbRegisterIntroduceeDataModel.LastName,
                            App.Engine.SyncExecute.Introducee.DbRegisterIntroduceeDataModel.BirthDate,
                            App.Engine.SyncExecute.Introducee.DbRegisterIntroduceeDataModel.IdCardNo,
                            App.Engine.SyncExecute.Introducee.DbRegisterIntroduceeDataModel.Email,
                            App.Engine.SyncExecute.Introducee.DbRegisterIntroduceeDataModel.Phone,
                            App.Engine.SyncExecute.Introducee.DbRegisterIntroduceeDataModel.Zip,
                            App.Engine.SyncExecute.Introducee.DbRegisterIntroduceeDataModel.Susp,
                            App.Engine.SyncExecute.Introducee.DbRegisterIntroduceeDataModel.Street,
                            App.Engine.SyncExecute.Introducee.DbRegisterIntroduceeDataModel.AlsoRank,
                            App.Engine.SyncExecute.Introducee.DbRegisterIntroduceeDataModel.Occupation,
                            App.Engine.SyncExecute.Introducee.DbRegisterIntroduceeDataModel.Country,
                            App.Engine.SyncExecute.Introducee.DbRegisterIntroduceeDataModel.Location,
                            App.Engine.SyncExecute.Introducee.DbRegisterIntroduceeDataModel.MemberCategory,
                            App.Engine.SyncExecute.Introducee.DbRegisterIntroduceeDataModel.MiscClubIds,
                            App.Engine.SyncExecute.Introducee.DbRegisterIntroduceeDataModel.IntroduceeUID,
                            App.Engine.SyncExecute.Introducee.DbRegisterIntroduceeDataModel.ChildIUID,
                            App.Engine.SyncExecute.Introducee.DbRegisterIntroduceeDataModel.MainShooter);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateShootingRangeData":
                        // The range is saved before its range number. If the first save throws,
                        // the second is skipped, and the catch block reports Failed for the whole
                        // request.
                        await App.Engine.SyncExecute.ShootingRange.AddOrUpdate(App.Engine.SyncExecute.ShootingRange.ReceivedShootingRange);
                        await App.Engine.SyncExecute.RangeNumber.AddOrUpdate(App.Engine.SyncExecute.RangeNumber.ReceivedRangeNumber);

                        ReportToClient = "Succeeded";

                        break;
                    case "UpdateSaveWeaponResponse":
                        await App.Engine.SyncExecute.SaveWeaponResponses.AddOrUpdate(App.Engine.SyncExecute.SaveWeaponResponses.DbSaveWeaponResponseDataModel);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateAmmunitionPermissionCaliberType":
                        // An ammunition permission is identified here by the pair
                        // CaliberTypeGroupId and Timestamp, not by its own id. The same group with
                        // a different Timestamp therefore creates a new row.
                        AmmunitionPermissions AmmunitionPermission = await App.Engine.SyncExecute.AmmunitionPermissions.SingleOrDefaultAsync(m =>
                        m.CaliberTypeGroupId == App.Engine.SyncExecute.AmmunitionPermissionCaliberType.DbAmmunitionPermissionCaliberTypeDataModel.CaliberTypeGroupId &&
                        m.Timestamp == App.Engine.SyncExecute.AmmunitionPermissionCaliberType.DbAmmunitionPermissionCaliberTypeDataModel.Timestamp);

                        if (AmmunitionPermission == null)
                        {
                            // A new row takes every field from the staged caliber-type model,
                            // including AmmunitionCategoryId and the weapon-stock flag.
                            AmmunitionPermission = new AmmunitionPermissions
                            {
                                CaliberTypeGroupId = App.Engine.SyncExecute.AmmunitionPermissionCaliberType.DbAmmunitionPermissionCaliberTypeDataModel.CaliberTypeGroupId,
                                Timestamp = App.Engine.SyncExecute.AmmunitionPermissionCaliberType.DbAmmunitionPermissionCaliberTypeDataModel.Timestamp,
                                AmmunitionCategoryId = App.Engine.SyncExecute.AmmunitionPermissionCaliberType.DbAmmunitionPermissionCaliberTypeDataModel.AmmunitionCategoryId,
                                AmmunitionBuyingPermission = App.Engine.SyncExecute.AmmunitionPermissionCaliberType.DbAmmunitionPermissionCaliberTypeDataModel.AmmunitionBuyingPermission,
                                PhysicalBullets = App.Engine.SyncExecute.AmmunitionPermissionCaliberType.DbAmmunitionPermissionCaliberTypeDataModel.PhysicalBullets,
                                IsAmmunitionCategoryUsedByWeaponStock = App.Engine.SyncExecute.AmmunitionPermissionCaliberType.DbAmmunitionPermissionCaliberTypeDataModel.IsAmmunitionCategoryUsedByWeaponStock
                            };
                        }
                        else
                        {
                            // On an existing row only AmmunitionBuyingPermission and
                            // PhysicalBullets are refreshed. Its AmmunitionCategoryId and
                            // IsAmmunitionCategoryUsedByWeaponStock stay as they were stored.
                            AmmunitionPermission.AmmunitionBuyingPermission = App.Engine.SyncExecute.AmmunitionPermissionCaliberType.DbAmmunitionPermissionCaliberTypeDataModel.AmmunitionBuyingPermission;
                            AmmunitionPermission.PhysicalBullets = App.Engine.SyncExecute.AmmunitionPermissionCaliberType.DbAmmunitionPermissionCaliberTypeDataModel.PhysicalBullets;
                        }

                        await App.Engine.SyncExecute.AmmunitionPermissions.AddOrUpdate(AmmunitionPermission);

                        ReportToClient = "Succeeded";
                        break;
                    case "HandleTemporaryTarget":
                        // A temporary target is matched by its Trace value. A new target gets
                        // Trace, CustomersTarget, No and ShooterUIID from the staged model; an
                        // existing one changes only CustomersTarget.
                        Target TargetResult = await App.Engine.SyncExecute.Target.SingleOrDefaultAsync(m => m.Trace == App.Engine.SyncExecute.Target.DbTemporaryTargetDataModel.Trace);

                        if (TargetResult == null)
                        {
                            TargetResult = new Target
                            {
                                Trace = App.Engine.SyncExecute.Target.DbTemporaryTargetDataModel.Trace,
                                CustomersTarget = App.Engine.SyncExecute.Target.DbTemporaryTargetDataModel.CustomersTarget,
                                No = App.Engine.SyncExecute.Target.DbTemporaryTargetDataModel.No,
                                ShooterUIID = App.Engine.SyncExecute.Target.DbTemporaryTargetDataModel.ShooterUIID
                            };
                        }
                        else
                        {
                            TargetResult.CustomersTarget = App.Engine.SyncExecute.Target.DbTemporaryTargetDataModel.CustomersTarget;
                        }

                        await App.Engine.SyncExecute.Target.AddOrUpdate(TargetResult);

                        ReportToClient = "Succeeded";
                        break;
                    case "TransferAttendanceData":
                        // Builds the shooter's attendance data from the stored records. The
                        // attendance fields below fall back to it whenever the staged attendance
                        // leaves a value empty.
                        ShooterDataModel ShooterDataTransfer =
                                await App.Engine.SyncExecute.AttendanceExtend.DynamicAttendanceDataModel(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ShooterUID);

                        // The UID is copied into a local variable first, so the delete predicates
                        // below compare against a plain string instead of reading the long
                        // property chain.
                        string ShooterUID = App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.Shooter.ShooterUID;

                        // Only weapon permissions and storage blockages are replaced here.
                        // Memberships and member categories are left as they are, unlike in
                        // UpdateShooterDataModel.
                        await App.Engine.SyncExecute.WeaponPermissions.ExecuteDeleteAsync(m => m.ShooterUID == ShooterUID);
                        await App.Engine.SyncExecute.WeaponStorageBlockages.ExecuteDeleteAsync(m => m.ShooterUID == ShooterUID);

                        if (App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.WeaponPermissions != null)
                        {
                            await App.Engine.SyncExecute.WeaponPermissions.AddRangeAsync(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.WeaponPermissions ?? []);
                        }

                        if (App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.WeaponStorageBlockages != null)
                        {
                            await App.Engine.SyncExecute.WeaponStorageBlockages.AddRangeAsync(App.Engine.SyncExecute.Shooter.DbDynamicShooterDataModel.WeaponStorageBlockages ?? []);
                        }

                        // The attendance row is updated only when the stored data was found and
                        // has a ShooterUID. Otherwise only the permission and blockage replacement
                        // above takes effect, and the request still reports Succeeded.
                        if (ShooterDataTransfer != null && !string.IsNullOrEmpty(ShooterDataTransfer.Shooter.ShooterUID))
                        {
                            // Each attendance field prefers the staged value and otherwise takes
                            // the first booking. For example, a staged Date of empty text makes
                            // the date come from Bookings[0].Date, while any non-empty staged Date
                            // is converted instead. Both come from Convert.ToDateTime, which
                            // throws on text it cannot read, and the catch block then reports
                            // Failed.
                            DateTime AttendanceDate =
                                   ShooterDataTransfer != null && !string.IsNullOrEmpty(App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance.Date) ?
                                   Convert.ToDateTime(App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance.Date) : Convert.ToDateTime(ShooterDataTransfer.Bookings[0].Date);

                            string AttendanceListIdTransfer =
                                   ShooterDataTransfer != null && !string.IsNullOrEmpty(App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance.AttendanceListId) ?
                                   App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance.AttendanceListId : ShooterDataTransfer.Bookings[0].AttendanceListId;

                            string ShooterUIDTransfer =
                                   ShooterDataTransfer != null && !string.IsNullOrEmpty(App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance.ShooterUID) ?
                                   App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance.ShooterUID : ShooterDataTransfer.Bookings[0].ShooterUID;

                            // AttendanceUIID chooses which stored attendance row gets the updated
                            // values, so a fallback here means the row of the first booking is
                            // updated.
                            string AttendanceUIIDTransfer =
                                   App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance != null
                                   && !string.IsNullOrEmpty(App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance.AttendanceUIID) ?
                                   App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance.AttendanceUIID : ShooterDataTransfer.Bookings[0].AttendanceUIID;

                            string ShooterNameTransfer =
                                   App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance != null
                                   && !string.IsNullOrEmpty(App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance.Name) ?
                                   App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance.Name : ShooterDataTransfer.Bookings[0].Name;

                            string AttendanceTimestampTransfer =
                                   App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance != null
                                   && !string.IsNullOrEmpty(App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance.Timestamp) ?
                                   App.Engine.SyncExecute.AttendanceExtend.DbDynamicAttendanceDataModel.Attendance.Timestamp : ShooterDataTransfer.Bookings[0].Timestamp;

                            // The row is looked up by the chosen AttendanceUIID. If no stored row
                            // matches, it is null and setting its fields throws, which the catch
                            // block turns into a Failed reply.
                            Attendance AttendanceResult = await App.Engine.SyncExecute.Attendance.SingleOrDefaultAsync(m => m.AttendanceUIID == AttendanceUIIDTransfer);

                            // The date is stored in the ToDutchDate text form, whichever source it
                            // came from.
                            AttendanceResult.Date = AttendanceDate.ToDutchDate();
                            AttendanceResult.AttendanceListId = AttendanceListIdTransfer;
                            AttendanceResult.ShooterUID = ShooterUIDTransfer;
                            AttendanceResult.Name = ShooterNameTransfer;
                            AttendanceResult.Timestamp = AttendanceTimestampTransfer;
                            // The three state flags are always taken from the first booking, even
                            // when every other field came from the staged attendance.
                            AttendanceResult.IsModified = ShooterDataTransfer.Bookings[0].IsModified;
                            AttendanceResult.NewRecord = ShooterDataTransfer.Bookings[0].NewRecord;
                            AttendanceResult.IsSelected = ShooterDataTransfer.Bookings[0].IsSelected;

                            await App.Engine.SyncExecute.Attendance.AddOrUpdate(AttendanceResult);
                        }
                        ReportToClient = "Succeeded";
                        break;
                    // From here on, most cases share one pattern. Each upserts the model staged on
                    // the matching SyncExecute property and reports Succeeded. Their success
                    // depends only on AddOrUpdate not throwing.
                    case "UpdateClubRaceNumber":
                        await App.Engine.SyncExecute.ClubRaceNumbers.AddOrUpdate(App.Engine.SyncExecute.ClubRaceNumbers.DbReceivedClubRaceNumber);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateWeaponCategory":
                        await App.Engine.SyncExecute.WeaponCategory.AddOrUpdate(App.Engine.SyncExecute.WeaponCategory.DbReceivedWeaponCategory);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateCaliber":
                        await App.Engine.SyncExecute.Caliber.AddOrUpdate(App.Engine.SyncExecute.Caliber.DbReceivedCaliber);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateAmmunition":
                        await App.Engine.SyncExecute.Ammunition.AddOrUpdate(App.Engine.SyncExecute.Ammunition.DbReceivedAmmunition);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateAmmunitionCategory":
                        await App.Engine.SyncExecute.AmmunitionCategories.AddOrUpdate(App.Engine.SyncExecute.AmmunitionCategories.DbReceivedAmmunitionCategories);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateWeaponType":
                        await App.Engine.SyncExecute.WeaponTypes.AddOrUpdate(App.Engine.SyncExecute.WeaponTypes.DbReceivedWeaponType);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateCaliberType":
                        await App.Engine.SyncExecute.CaliberTypes.AddOrUpdate(App.Engine.SyncExecute.CaliberTypes.DbReceivedCaliberType);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateMemberCategory":
                        await App.Engine.SyncExecute.MemberCategories.AddOrUpdate(App.Engine.SyncExecute.MemberCategories.DbReceivedMemberCategories);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateUserRole":
                        await App.Engine.SyncExecute.UserRoles.AddOrUpdate(App.Engine.SyncExecute.UserRoles.DbReceivedUserRole);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateCanteenItem":
                        await App.Engine.SyncExecute.CanteenItems.AddOrUpdate(App.Engine.SyncExecute.CanteenItems.DbReceivedCanteenItem);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateWallet":
                        await App.Engine.SyncExecute.Wallet.AddOrUpdate(App.Engine.SyncExecute.Wallet.DbReceivedWallet);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateTargetTrace":
                        await App.Engine.SyncExecute.Target.AddOrUpdate(App.Engine.SyncExecute.Target.DbReceivedTarget);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateWalletTransactionHistory":
                        // Every stored wallet transaction is loaded, only to check whether this
                        // transaction's UID is already present.
                        List<WalletTransactionHistory> ExistingWalletTransactionHistory = await App.Engine.SyncExecute.WalletTransactionHistory.Get();

                        // A transaction is written only when its UID is new. An entry that was
                        // already stored is never overwritten by a later copy, unlike the
                        // AddOrUpdate cases around it.
                        if (!ExistingWalletTransactionHistory.Any(m => m.WalletTransactionHistoryUID == App.Engine.SyncExecute.WalletTransactionHistory.DbRegisterWalletTransactionHistoryDataModel.WalletTransactionHistoryUID))
                        {
                            await App.Engine.SyncExecute.WalletTransactionHistory.AddOrUpdate(App.Engine.SyncExecute.WalletTransactionHistory.DbRegisterWalletTransactionHistoryDataModel);
                        }

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateSalesDataHistory":
                        await App.Engine.SyncExecute.SalesDataHistory.AddOrUpdate(App.Engine.SyncExecute.SalesDataHistory.DbRegisterSalesDataHistoryDataModel);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateAttendanceHistory":
                        await App.Engine.SyncExecute.AttendanceHistory.AddOrUpdate(App.Engine.SyncExecute.AttendanceHistory.DbRegisterAttendanceHistoryDataModel);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateAttendanceStatusType":
                        await App.Engine.SyncExecute.AttendanceStatusType.AddOrUpdate(App.Engine.SyncExecute.AttendanceStatusType.DbReceivedStatusType);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateClientTransaction":
                        await App.Engine.SyncExecute.ClientTransaction.AddOrUpdate(App.Engine.SyncExecute.ClientTransaction.DbReceivedClientTransaction);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateShooterRequiredWeaponTraining":
                        await App.Engine.SyncExecute.ShooterRequiredWeaponTraining.AddOrUpdate(App.Engine.SyncExecute.ShooterRequiredWeaponTraining.DbReceivedShooterRequiredWeaponTraining);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateTrainingType":
                        await App.Engine.SyncExecute.TrainingTypes.AddOrUpdate(App.Engine.SyncExecute.TrainingTypes.DbReceivedTrainingTypes);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateSettingReceivedValue":
                        // The received setting is saved first. When UserSettings has any rows,
                        // UpdateLastReadSetting is then called with the same setting.
                        await App.Engine.SyncExecute.Settings.AddOrUpdate(App.Engine.SyncExecute.Settings.DbReceivedDataModel);

                        if (await App.Engine.SyncExecute.UserSettings.HasRecords())
                        {
                            await App.Engine.SyncExecute.UserSettings.UpdateLastReadSetting(App.Engine.SyncExecute.Settings.DbReceivedDataModel);
                        }

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateAmmunitionPermission":
                        // Looks up the stored permission by its AmmunitionPermissionId, unlike the
                        // caliber-type case above, which matches on group and Timestamp.
                        AmmunitionPermissions AmmunitionPermissionRowData = await App.Engine.SyncExecute.AmmunitionPermissions.SingleOrDefaultAsync(m =>
                        m.AmmunitionPermissionId == App.Engine.SyncExecute.AmmunitionPermissions.DbReceivedAmmunitionPermission.AmmunitionPermissionId);

                        if (App.Engine.SyncExecute.AmmunitionPermissions.DbReceivedAmmunitionPermission != null &&
                            AmmunitionPermissionRowData == null)
                        {
                            // Only the id is set on a new row; every other field is filled by the
                            // copy below, which is the same for new and existing rows.
                            AmmunitionPermissionRowData = new AmmunitionPermissions
                            {
                                AmmunitionPermissionId = App.Engine.SyncExecute.AmmunitionPermissions.DbReceivedAmmunitionPermission.AmmunitionPermissionId
                            };
                        }


                        // All six fields are overwritten from the received permission, so after
                        // this save the stored row matches what was received field for field.
                        AmmunitionPermissionRowData.CaliberTypeGroupId = App.Engine.SyncExecute.AmmunitionPermissions.DbReceivedAmmunitionPermission.CaliberTypeGroupId;
                        AmmunitionPermissionRowData.Timestamp = App.Engine.SyncExecute.AmmunitionPermissions.DbReceivedAmmunitionPermission.Timestamp;
                        AmmunitionPermissionRowData.AmmunitionCategoryId = App.Engine.SyncExecute.AmmunitionPermissions.DbReceivedAmmunitionPermission.AmmunitionCategoryId;
                        AmmunitionPermissionRowData.AmmunitionBuyingPermission = App.Engine.SyncExecute.AmmunitionPermissions.DbReceivedAmmunitionPermission.AmmunitionBuyingPermission;
                        AmmunitionPermissionRowData.PhysicalBullets = App.Engine.SyncExecute.AmmunitionPermissions.DbReceivedAmmunitionPermission.PhysicalBullets;
                        AmmunitionPermissionRowData.IsAmmunitionCategoryUsedByWeaponStock = App.Engine.SyncExecute.AmmunitionPermissions.DbReceivedAmmunitionPermission.IsAmmunitionCategoryUsedByWeaponStock;

                        await App.Engine.SyncExecute.AmmunitionPermissions.AddOrUpdate(AmmunitionPermissionRowData);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateWeaponPermission":
                        await App.Engine.SyncExecute.WeaponPermissions.AddOrUpdate(App.Engine.SyncExecute.WeaponPermissions.ReceivedWeaponPermission);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateWeaponPermissionComponent":
                        await App.Engine.SyncExecute.WeaponPermissionComponent.AddOrUpdate(App.Engine.SyncExecute.WeaponPermissionComponent.ReceivedWeaponPermissionComponent);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateWeaponStorageBlockage":
                        await App.Engine.SyncExecute.WeaponStorageBlockages.AddOrUpdate(App.Engine.SyncExecute.WeaponStorageBlockages.ReceivedWeaponStorageBlockages);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateAttendanceCorrespondents":
                        await App.Engine.SyncExecute.AttendanceExtend.AddOrUpdateExistingAttendanceCorrespondent(App.Engine.SyncExecute.AttendanceExtend.DbReceivedAttendanceCorrespondents);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateTrainingSubmissionDataModel":
                        await App.Engine.SyncExecute.TrainingSubmissions.AddOrUpdate(App.Engine.SyncExecute.TrainingSubmissions.DbReceivedTrainingSubmissions);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateSubmittedRaceNumbers":
                        // A submitted race number is identified by the pair TrainingSubmissionId
                        // and RaceNumberId. When that pair is already stored, the row is saved
                        // again unchanged, because the case copies no other fields onto it.
                        SubmittedRaceNumbers SubmittedRaceNumberUpdate = await App.Engine.SyncExecute.SubmittedRaceNumbers.SingleOrDefaultAsync(m =>
                        m.TrainingSubmissionId == App.Engine.SyncExecute.SubmittedRaceNumbers.DbReceivedSubmittedRaceNumber.TrainingSubmissionId &&
                        m.RaceNumberId == App.Engine.SyncExecute.SubmittedRaceNumbers.DbReceivedSubmittedRaceNumber.RaceNumberId);

                        if (SubmittedRaceNumberUpdate == null)
                        {
                            SubmittedRaceNumberUpdate = new SubmittedRaceNumbers
                            {
                                TrainingSubmissionId = App.Engine.SyncExecute.SubmittedRaceNumbers.DbReceivedSubmittedRaceNumber.TrainingSubmissionId,
                                RaceNumberId = App.Engine.SyncExecute.SubmittedRaceNumbers.DbReceivedSubmittedRaceNumber.RaceNumberId
                            };
                        }

                        await App.Engine.SyncExecute.SubmittedRaceNumbers.AddOrUpdate(SubmittedRaceNumberUpdate);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateSytarexTypes":
                        await App.Engine.SyncExecute.SytarexTypes.AddOrUpdate(App.Engine.SyncExecute.SytarexTypes.DbReceivedSytarexType);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateSytarexResults":
                        await App.Engine.SyncExecute.SytarexResults.AddOrUpdate(App.Engine.SyncExecute.SytarexResults.DbReceivedSytarexResult);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateSytarexCards":
                        // The card is matched by SytarexCardId. A missing card is created with
                        // only that id, and the copy below fills the rest.
                        SytarexCards SytarexCardsResult = await App.Engine.SyncExecute.SytarexCards.SingleOrDefaultAsync(m =>
                        m.SytarexCardId == App.Engine.SyncExecute.SytarexCards.DbReceivedSytarexCard.SytarexCardId);

                        if (SytarexCardsResult == null)
                        {
                            SytarexCardsResult = new SytarexCards
                            {
                                SytarexCardId = App.Engine.SyncExecute.SytarexCards.DbReceivedSytarexCard.SytarexCardId
                            };
                        }

                        // Six fields are copied from the received card onto the stored or new
                        // card, so a value received as null replaces the stored one.
                        SytarexCardsResult.ShooterId = App.Engine.SyncExecute.SytarexCards.DbReceivedSytarexCard.ShooterId;
                        SytarexCardsResult.Competition = App.Engine.SyncExecute.SytarexCards.DbReceivedSytarexCard.Competition;
                        SytarexCardsResult.Date = App.Engine.SyncExecute.SytarexCards.DbReceivedSytarexCard.Date;
                        SytarexCardsResult.GlobalSytarexResultId = App.Engine.SyncExecute.SytarexCards.DbReceivedSytarexCard.GlobalSytarexResultId;
                        SytarexCardsResult.Division = App.Engine.SyncExecute.SytarexCards.DbReceivedSytarexCard.Division;
                        SytarexCardsResult.Place = App.Engine.SyncExecute.SytarexCards.DbReceivedSytarexCard.Place;

                        await App.Engine.SyncExecute.SytarexCards.AddOrUpdate(SytarexCardsResult);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateUserTagTypes":
                        await App.Engine.SyncExecute.UserTagTypes.AddOrUpdate(App.Engine.SyncExecute.UserTagTypes.DbReceivedDataModel);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateUserTags":
                        await App.Engine.SyncExecute.UserTags.AddOrUpdate(App.Engine.SyncExecute.UserTags.DbReceivedDataModel);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateSettingValue":
                        // The setting is matched by SettingId. Only SettingText,
                        // LastEvaluationDate and UserTagType are copied onto it, so any other
                        // stored field keeps its value.
                        Setting SettingValue = await App.Engine.SyncExecute.Settings.SingleOrDefaultAsync(m =>
                        m.SettingId == App.Engine.SyncExecute.Settings.DbReceivedDataModel.SettingId);

                        if (SettingValue == null)
                        {
                            SettingValue = new Setting
                            {
                                SettingId = App.Engine.SyncExecute.Settings.DbReceivedDataModel.SettingId
                            };
                        }

                        SettingValue.SettingText = App.Engine.SyncExecute.Settings.DbReceivedDataModel.SettingText;
                        SettingValue.LastEvaluationDate = App.Engine.SyncExecute.Settings.DbReceivedDataModel.LastEvaluationDate;
                        SettingValue.UserTagType = App.Engine.SyncExecute.Settings.DbReceivedDataModel.UserTagType;

                        await App.Engine.SyncExecute.Settings.AddOrUpdate(SettingValue);

                        ReportToClient = "Succeeded";
                        break;
                    case "UpdateUserSettings":
                        await App.Engine.SyncExecute.UserSettings.AddOrUpdate(App.Engine.SyncExecute.UserSettings.DbReceivedDataModel);

                        ReportToClient = "Succeeded";
                        break;
                    // An unknown request name is still answered with Succeeded, and the sync id is
                    // stored, even though the database is not touched.
                    default:
                        ReportToClient = "Succeeded";
                        break;
                }

                // Only the exact text Succeeded counts as success. Failed and the empty value from
                // a conflicting AddAttendanceData both lead to the failure reply.
                if (ReportToClient == "Succeeded")
                {
                    // The reply goes through App.Engine.SyncServer and carries
                    // CommunicationsPassword, the name Response_ plus the request name, and the
                    // status. A request named UpdateWallet, for example, is answered as
                    // Response_UpdateWallet.
                    App.Engine.SyncServer.SendData(new ClientServerRequestResponse(App.Engine.CommunicationsPassword,
                        $"Response_{RequestReceived.Request}", "Succeeded"));

                    // The sync id is recorded only after the success reply has been sent. The call
                    // uses the default ExistingData false, so it overwrites the id on every
                    // ClientUUId row and inserts nothing when the table is empty.
                    App.Engine.SyncServer.SetSyncUUID(RequestReceived.SyncUUID);
                }
                else
                {
                    // Unlike the success reply, a failure reply adds
                    // _LiveSyncServerConnectionRequestData as a fourth argument, and the sync id
                    // is left unchanged.
                    App.Engine.SyncServer.SendData(new ClientServerRequestResponse(App.Engine.CommunicationsPassword,
                        $"Response_{RequestReceived.Request}",
                        "Failed",
                        App.Engine.Parameter._LiveSyncServerConnectionRequestData));
                }
            }
            catch (Exception ErrorException)
            {
                // Joins the exception's Source, InnerException, StackTrace and Message, one per
                // line. A null InnerException or StackTrace becomes an empty line, because
                // concatenating null gives empty text.
                ErrorWho = ErrorException.Source + Environment.NewLine + ErrorException.InnerException + Environment.NewLine +
                    ErrorException.StackTrace + Environment.NewLine + ErrorException.Message;

                // The same Response_ name is used on this path, so the peer can match the failure
                // to its request. SetSyncUUID is not called here, so the stored sync id keeps its
                // previous value.
                App.Engine.SyncServer.SendData(new ClientServerRequestResponse(App.Engine.CommunicationsPassword,
                     $"Response_{RequestReceived.Request}", "Failed", ErrorWho));
            }
        }
    }
}
