/*
 * Handles each text message that arrives on one client's TCP connection. It answers a connect
 * handshake and a long list of named requests. A connect message gets a reply followed by an
 * attachment zip from the cache directory. A client-server request is unpacked by
 * ClientServerRequest and dispatched by an exact match on its Request name. Most branches parse
 * JsonMessage, store it through DataRepository or a .conf file in the cache directory, publish a
 * notification on App.Engine.MessageQueue, reply through Send with a tag of Response_ plus the
 * request name, and then append an encrypted LogItem.
 */
using System.Net.Sockets;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models.Finance;
using PrinoVex.Models.LiveSync;
using PrinoVex.Models.Logs;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

/// <summary>
/// One instance serves one connected client. The primary constructor passes deviceId and the
/// TcpClient straight to BaseServerClient, which supplies GetRequestType, ServerConnect,
/// ClientServerRequest, Send, SendAttachmentFile and PullRequests. The class adds no fields, so
/// every piece of shared state it touches lives in App.Engine, DataRepository, the static
/// MembershipDataModel members or the cache directory.
/// </summary>
internal class LiveSyncServer(string deviceId, TcpClient client) : BaseServerClient(deviceId, client)
{
    /// <summary>
    /// Runs once per received message. Each await keeps a branch's steps in order, so within a
    /// branch the reply goes out before the log write starts. A message whose type is neither
    /// ServerConnect nor ClientServerRequest falls through both branches and gets no reply.
    /// </summary>
    public override async Task HandleMessageAsync(string message)
    {
        // The type is read from the raw message before any payload is parsed. Only the two types
        // tested below lead to any work.
        var requestType = GetRequestType(message);
        if (requestType == ERequestType.ServerConnect)
        {
            // ServerConnect builds the handshake reply from the raw message. It is sent before the
            // attachment, so the client has its connection answer before the file arrives.
            var response = ServerConnect(message);
            // The tag embeds the managed thread id. For example, a handler running on thread 7
            // sends with the tag Connect_7, so handshakes handled on different threads carry
            // different tags.
            Send(response, $"Connect_{Thread.CurrentThread.ManagedThreadId}");
            // The attachment path is the cache directory joined with CommunicationsPassword
            // followed by _UpdateData.zip. The zip must already exist there under the current
            // password, and changing the password changes which file is looked up.
            await SendAttachmentFile(Path.Combine(FileSystem.Current.CacheDirectory, $"{App.Engine.CommunicationsPassword}_UpdateData.zip"));
        }
        else if (requestType == ERequestType.ClientServerRequest)
        {
            // ClientServerRequest yields the request name in Request and its payload in
            // JsonMessage. The chain below compares Request with ==, which is an exact,
            // case-sensitive ordinal match. A name that matches no branch is dropped silently with
            // no reply.
            var wcr = ClientServerRequest(message);
            // Shooter data is round-tripped: the payload is parsed, serialized again and stored.
            // The re-serialized form, not the raw input, is echoed back, so the client sees the
            // server's own rendering of what was stored.
            if (wcr.Request == "ShooterDataModel")
            {
                try
                {
                    // If the payload cannot be parsed, the catch runs before DataRepository is
                    // touched. Nothing is stored and the client receives Failed.
                    var shooterData = await DataConverter.StringToEObject<ShooterDataModel>(wcr.JsonMessage);
                    var shooterJson = await DataConverter.EObjectToString(shooterData);
                    // Storage happens before the reply, so a success reply means
                    // ShooterDataModelSync returned without throwing.
                    DataRepository.ShooterDataModelSync(shooterData);
                    // The success reply wraps the stored JSON in Data, with RequestID and the send
                    // tag both set to Response_ShooterDataModel.
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = shooterJson
                    }), $"Response_{wcr.Request}");
                    // BeforeAction is a fixed sentence serialized as a JSON string, so it holds
                    // that sentence in quotes rather than the earlier data; AfterAction holds the
                    // stored JSON. The log write follows the reply, so an exception here reaches
                    // the catch, and a Failed reply then follows the success reply already sent.
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The Shooter data model"), AfterAction = shooterJson, Message = @$"Shooter data model changed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                    // The failure reply's RequestID is the bare request name, ShooterDataModel,
                    // while the send tag still reads Response_ShooterDataModel. A receiver keyed
                    // on RequestID therefore sees success and failure under different ids.
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "DailyAttendance")
            {
                try
                {
                    // Same round-trip as the shooter branch: parse, serialize again, then
                    // DailyAttendanceSync. A malformed payload never reaches the repository.
                    var attendance = await DataConverter.StringToEObject<Attendance>(wcr.JsonMessage);
                    var attendanceJson = await DataConverter.EObjectToString(attendance);
                    DataRepository.DailyAttendanceSync(attendance);
                    // The reply echoes the re-serialized attendance record, so the client can
                    // compare it with what it sent.
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = attendanceJson
                    }), $"Response_{wcr.Request}");
                    // This entry is logged with EAction.Update. It is the only branch in the chain
                    // that does not use EAction.Save.
                    LogItem li = new() { ActionType = EAction.Update, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The DailyAttendance data model"), AfterAction = attendanceJson, Message = @$"DailyAttendance data model changed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "ClientUpdateClubLogo")
            {
                try
                {
                    // Any existing ClubLogo.jpg is deleted first. An empty or null JsonMessage
                    // therefore clears the logo instead of leaving the old one in place. When a
                    // payload is present, the file is written again from the decoded bytes.
                    if (File.Exists(Path.Combine(FileSystem.Current.CacheDirectory, "ClubLogo.jpg")))
                        File.Delete(Path.Combine(FileSystem.Current.CacheDirectory, "ClubLogo.jpg"));
                    if (!string.IsNullOrEmpty(wcr.JsonMessage))
                    {
                        // In this branch JsonMessage carries Base64 image bytes, not JSON. Invalid
                        // Base64 throws FormatException after the old logo has already been
                        // deleted, so the client gets Failed and the cache holds no logo.
                        var data = Convert.FromBase64String(wcr.JsonMessage);
                        await File.WriteAllBytesAsync(Path.Combine(FileSystem.Current.CacheDirectory, "ClubLogo.jpg"), data);
                    }
                    // The notification is raised whether the logo was cleared or replaced, so
                    // listeners must handle ClubLogo.jpg being absent. No log entry is written in
                    // this branch.
                    App.Engine.MessageQueue.ClubLogoUpdated();
                    // Data is the literal Success. The reply carries no image data back.
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = "Success"
                    }), $"Response_{wcr.Request}");
                }
                catch
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "UpdateCaliberTypes")
            {
                try
                {
                    // The raw payload is written to CaliberTypes.conf before it is parsed. A
                    // payload that fails to parse still replaces the file, while the client is
                    // told Failed.
                    await File.WriteAllTextAsync(Path.Combine(FileSystem.Current.CacheDirectory, "CaliberTypes.conf"), wcr.JsonMessage);
                    CaliberTypes msg = await DataConverter.StringToEObject<CaliberTypes>(wcr.JsonMessage);
                    // Listeners receive the parsed object rather than the file path, so they can
                    // apply the update without rereading CaliberTypes.conf.
                    App.Engine.MessageQueue.CaliberTypesUpdated(msg);
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = "Success"
                    }), $"Response_{wcr.Request}");
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The Caliber types"), AfterAction = wcr.JsonMessage, Message = @$"Caliber types changed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                    // Here the failure reply keeps the Response_ prefixed RequestID, so success
                    // and failure share one id, unlike the shooter, attendance and logo branches.
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "UpdateWeaponTypes")
            {
                try
                {
                    // Same write-then-parse order as the caliber types branch: WeaponTypes.conf is
                    // overwritten with the raw payload before it is deserialized.
                    await File.WriteAllTextAsync(Path.Combine(FileSystem.Current.CacheDirectory, "WeaponTypes.conf"), wcr.JsonMessage);
                    WeaponTypes msg = await DataConverter.StringToEObject<WeaponTypes>(wcr.JsonMessage);
                    // The parsed list goes out through WeaponTypesRefreshed before the client is
                    // answered, so local listeners update first.
                    App.Engine.MessageQueue.WeaponTypesRefreshed(msg);
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = "Success"
                    }), $"Response_{wcr.Request}");
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The Weapon Types"), AfterAction = wcr.JsonMessage, Message = @$"Weapon types changed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "UpdateAttendanceStatusTypes")
            {
                try
                {
                    // Attendance status types are stored and published, but this branch sends no
                    // reply, on success or on failure. A client must not wait for a
                    // Response_UpdateAttendanceStatusTypes message.
                    await File.WriteAllTextAsync(Path.Combine(FileSystem.Current.CacheDirectory, "AttendanceStatusTypes.conf"), wcr.JsonMessage);
                    AttendanceStatusType msg = await DataConverter.StringToEObject<AttendanceStatusType>(wcr.JsonMessage);
                    App.Engine.MessageQueue.AttendanceStatusTypesChanged(msg);
                    // The log entry is written only if writing the file, parsing and publishing
                    // all succeed. An earlier exception ends the branch with nothing logged.
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The Attendance Status Types"), AfterAction = wcr.JsonMessage, Message = @$"Attendance status types changed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch(Exception e)
                {
                }
            }
            else if (wcr.Request == "UpdateMemberCategories")
            {
                try
                {
                    // Member categories follow the same no-reply pattern. The .conf file is
                    // replaced, the parsed categories are published, and an exception skips both
                    // the notification and the log entry.
                    await File.WriteAllTextAsync(Path.Combine(FileSystem.Current.CacheDirectory, "MemberCategories.conf"), wcr.JsonMessage);
                    MemberCategories msg = await DataConverter.StringToEObject<MemberCategories>(wcr.JsonMessage);
                    App.Engine.MessageQueue.MemberCategoriesChanged(msg);
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The Member categories"), AfterAction = wcr.JsonMessage, Message = @$"Member categories changed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                }
            }
            else if (wcr.Request == "UpdateUserRoles")
            {
                try
                {
                    // User roles also get no reply. The raw payload replaces UserRoles.conf first,
                    // then the parsed roles are published through UserRolesChanged.
                    await File.WriteAllTextAsync(Path.Combine(FileSystem.Current.CacheDirectory, "UserRoles.conf"), wcr.JsonMessage);
                    UserRoles msg = await DataConverter.StringToEObject<UserRoles>(wcr.JsonMessage);
                    App.Engine.MessageQueue.UserRolesChanged(msg);
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The User roles"), AfterAction = wcr.JsonMessage, Message = @$"User roles changed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                }
            }
            else if (wcr.Request == "UpdateCanteenItems")
            {
                try
                {
                    // Canteen items are stored in CanteenItems.conf and published without a reply.
                    // A parse failure leaves the new file in place but raises no notification.
                    await File.WriteAllTextAsync(Path.Combine(FileSystem.Current.CacheDirectory, "CanteenItems.conf"), wcr.JsonMessage);
                    CanteenItems msg = await DataConverter.StringToEObject<CanteenItems>(wcr.JsonMessage);
                    App.Engine.MessageQueue.CanteenItemsChanged(msg);
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The Canteen Items"), AfterAction = wcr.JsonMessage, Message = @$"Canteen items changed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                }
            }
            else if (wcr.Request == "UpdateMembershipDataModel")
            {
                try
                {
                    // Membership data replaces MembershipDataModel.conf. MemberProfileUpdated
                    // carries no payload and is raised only after the log write, so a failed log
                    // write also suppresses the notification. No reply is sent.
                    await File.WriteAllTextAsync(Path.Combine(FileSystem.Current.CacheDirectory, "MembershipDataModel.conf"), wcr.JsonMessage);
                    MembershipDataModel msg = await DataConverter.StringToEObject<MembershipDataModel>(wcr.JsonMessage);
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The Membership Data"), AfterAction = wcr.JsonMessage, Message = @$"Membership data has been changed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                    App.Engine.MessageQueue.MemberProfileUpdated();
                }
                catch(Exception e)
                {
                }
            }
            else if (wcr.Request == "ClientUpdatedMembershipPhoto")
            {
                try
                {
                    // PhotoUpdatedRequest supplies MemberNumber, which goes into the file name,
                    // and ImageData, which holds the raw image bytes.
                    var request = await DataConverter.StringToEObject<PhotoUpdatedRequest>(wcr.JsonMessage);
                    var cacheDirectory = Path.GetFullPath(FileSystem.Current.CacheDirectory);
                    // Both the cache directory and the photo path are made absolute, so the check
                    // below compares normalized paths.
                    var photoPath = Path.GetFullPath(Path.Combine(cacheDirectory, $"Member_{request.MemberNumber}.jpg"));
                    // The photo is written only if its path relative to the cache directory is
                    // just its file name. For MemberNumber 42 the relative path Member_42.jpg
                    // equals the file name. For ../x the path becomes a file x.jpg inside a folder
                    // Member_.., whose relative path differs from x.jpg, so the branch throws and
                    // nothing is written. The catch is empty, so no reply is sent.
                    if (!string.Equals(Path.GetRelativePath(cacheDirectory, photoPath), Path.GetFileName(photoPath), StringComparison.Ordinal))
                        throw new InvalidOperationException("Invalid member number for photo file.");
                    // WriteAllBytesAsync creates or overwrites Member_<number>.jpg. The
                    // notification comes after the write, so listeners find the new image when
                    // they reload.
                    await File.WriteAllBytesAsync(photoPath, request.ImageData);
                    App.Engine.MessageQueue.MemberProfileUpdated();
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The Membership Data"), AfterAction = wcr.JsonMessage, Message = @$"Membership data has been changed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch
                {
                }
            }
            else if (wcr.Request == "UpdateUserSettings")
            {
                try
                {
                    // User settings are saved to UserSettings.conf and published through
                    // UserSettingsChanged. As with the other no-reply branches, the client hears
                    // nothing back.
                    await File.WriteAllTextAsync(Path.Combine(FileSystem.Current.CacheDirectory, "UserSettings.conf"), wcr.JsonMessage);
                    UserSettings msg = await DataConverter.StringToEObject<UserSettings>(wcr.JsonMessage);
                    App.Engine.MessageQueue.UserSettingsChanged(msg);
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The User settings"), AfterAction = wcr.JsonMessage, Message = @$"User settings changed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                }
            }
            else if (wcr.Request == "UpdateSetting")
            {
                try
                {
                    // Engine settings are written to EngineSettings.conf and published through
                    // SaveSettingsChanged. No reply is sent, and the log entry goes through
                    // WriteLogFileEncrypted, which is not awaited here.
                    await File.WriteAllTextAsync(Path.Combine(FileSystem.Current.CacheDirectory, "EngineSettings.conf"), wcr.JsonMessage);
                    Setting msg = await DataConverter.StringToEObject<Setting>(wcr.JsonMessage);
                    App.Engine.MessageQueue.SaveSettingsChanged(msg);
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The EngineSettings"), AfterAction = wcr.JsonMessage, Message = @$"EngineSettings changed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    InformationHandlerWcNrA.WriteLogFileEncrypted(li);
                }
                catch (Exception e)
                {
                }
            }
            else if (wcr.Request == "UpdateSytarexCards")
            {
                try
                {
                    // The three Sytarex branches share one shape: overwrite the .conf file, parse
                    // it, publish it, reply Success, then log. On failure they reply Failed with
                    // the Response_ prefixed RequestID.
                    await File.WriteAllTextAsync(Path.Combine(FileSystem.Current.CacheDirectory, "SytarexCards.conf"), wcr.JsonMessage);
                    SytarexCards msg = await DataConverter.StringToEObject<SytarexCards>(wcr.JsonMessage);
                    App.Engine.MessageQueue.SytarexCardsChanged(msg);
                    // The reply confirms storage only. Data is the fixed word Success, not the
                    // stored cards.
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = "Success"
                    }), $"Response_{wcr.Request}");
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The SYTAREX Cards"), AfterAction = wcr.JsonMessage, Message = @$"SYTAREX-Cards changed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "UpdateSytarexResults")
            {
                try
                {
                    // Results are written to SytarexResults.conf before parsing, so the file is
                    // updated even when the client is told Failed.
                    await File.WriteAllTextAsync(Path.Combine(FileSystem.Current.CacheDirectory, "SytarexResults.conf"), wcr.JsonMessage);
                    SytarexResults msg = await DataConverter.StringToEObject<SytarexResults>(wcr.JsonMessage);
                    App.Engine.MessageQueue.SytarexResultsChanged(msg);
                    // The success reply follows the notification, so listeners on this device see
                    // the results before the client is answered.
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = "Success"
                    }), $"Response_{wcr.Request}");
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The SYTAREX Results"), AfterAction = wcr.JsonMessage, Message = @$"SYTAREX-Results changed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "UpdateSytarexTypes")
            {
                try
                {
                    // Sytarex types are handled like the cards and results: the file is written
                    // first, then parsed and published through SytarexTypesChanged.
                    await File.WriteAllTextAsync(Path.Combine(FileSystem.Current.CacheDirectory, "SytarexTypes.conf"), wcr.JsonMessage);
                    SytarexTypes msg = await DataConverter.StringToEObject<SytarexTypes>(wcr.JsonMessage);
                    App.Engine.MessageQueue.SytarexTypesChanged(msg);
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = "Success"
                    }), $"Response_{wcr.Request}");
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The SYTAREX Types"), AfterAction = wcr.JsonMessage, Message = @$"SYTAREX-Types changed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "UpdateUserTags")
            {
                try
                {
                    // User tags follow the same write, parse, publish and reply order. A failure
                    // after the reply produces a second reply carrying Failed.
                    await File.WriteAllTextAsync(Path.Combine(FileSystem.Current.CacheDirectory, "UserTags.conf"), wcr.JsonMessage);
                    UserTags msg = await DataConverter.StringToEObject<UserTags>(wcr.JsonMessage);
                    App.Engine.MessageQueue.UserTagsChanged(msg);
                    // Both RequestID and the tag use Response_UpdateUserTags, on success and on
                    // failure alike.
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = "Success"
                    }), $"Response_{wcr.Request}");
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The User tags"), AfterAction = wcr.JsonMessage, Message = @$"User-Tags changed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "UpdateUserTagTypes")
            {
                try
                {
                    // User tag types are stored separately from user tags, in UserTagTypes.conf,
                    // and published through UserTagTypesChanged.
                    await File.WriteAllTextAsync(Path.Combine(FileSystem.Current.CacheDirectory, "UserTagTypes.conf"), wcr.JsonMessage);
                    UserTagTypes msg = await DataConverter.StringToEObject<UserTagTypes>(wcr.JsonMessage);
                    App.Engine.MessageQueue.UserTagTypesChanged(msg);
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = "Success"
                    }), $"Response_{wcr.Request}");
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The User tags"), AfterAction = wcr.JsonMessage, Message = @$"User-Tags changed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "RegisterIntroducee")
            {
                try
                {
                    // The parsed command is unpacked into five separate arguments for
                    // RegisterNewIntroduceeAsync. Whatever that call returns is serialized into
                    // Data, so the client receives the repository result rather than an echo of
                    // its request.
                    var msg = await DataConverter.StringToEObject<IntroduceeRegister>(wcr.JsonMessage);
                    var result = await DataRepository.RegisterNewIntroduceeAsync(msg.Introducer, msg.IntroduceeFirstname, msg.IntroduceeLastname, msg.IntroduceeDateOfBirth, msg.IntroduceeGender);
                    var data = await DataConverter.EObjectToString(result);
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = data
                    }), $"Response_{wcr.Request}");
                    // AfterAction logs the incoming registration payload, not the repository
                    // result sent to the client.
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The Register Introducee command"), AfterAction = wcr.JsonMessage, Message = @$"New Introducee has been registered", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch(Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "NotifyShooterRegularityChecked")
            {
                try
                {
                    // The Success reply is sent before the notification is raised. The client is
                    // therefore answered even if NotifyShooterRegularityChecked throws, and in
                    // that case a Failed reply follows.
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = "Success"
                    }), $"Response_{wcr.Request}");
                    // The payload is forwarded as a plain string and is never parsed in this
                    // branch.
                    App.Engine.MessageQueue.NotifyShooterRegularityChecked(wcr.JsonMessage);
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The NotifyShooterRegularityChecked command"), AfterAction = wcr.JsonMessage, Message = @$"NotifyShooterRegularityChecked has been executed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch(Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "RefreshUserRequests")
            {
                // PullRequests receives the current calendar year and 0. This branch has no
                // try/catch, so an exception from it leaves HandleMessageAsync and no reply is
                // sent.
                var response = await PullRequests(DateTime.Now.Year, 0);
                // The reply is the response object serialized with indentation, not wrapped in
                // ClientServerRequestResponse. Its tag ends with the payload: for a JsonMessage of
                // abc the tag is Response_RequestsRefreshed_abc, which lets the client match the
                // reply to its own call.
                Send(JsonConvert.SerializeObject(response, Formatting.Indented), $"Response_RequestsRefreshed_{wcr.JsonMessage}");
            }
            else if (wcr.Request == "XpStandMonitorResult")
            {
                try
                {
                    // This payload is parsed with JsonConvert directly rather than through
                    // DataConverter, so it is read as plain JSON.
                    var msg = JsonConvert.DeserializeObject<XpStandMonitorResult>(wcr.JsonMessage);
                    App.Engine.MessageQueue.XpStandResult(msg);
                    // Success is sent after the result has been handed to XpStandResult, so a
                    // throwing listener produces Failed instead.
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = "Success"
                    }), $"Response_{wcr.Request}");
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The command XpStandMonitorResult"), AfterAction = wcr.JsonMessage, Message = @$"XpStandMonitorResult has been executed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "UsersReceivedAmmunitionItemsPerMonth")
            {
                try
                {
                    // Only MemberNumber of the parsed UserWeaponUsedAmmunition is used. The
                    // per-month counts come from the repository and are serialized into Data.
                    var msg = await DataConverter.StringToEObject<UserWeaponUsedAmmunition>(wcr.JsonMessage);
                    var result = await DataRepository.UserReceivedAmmunitionCountPerMonth(msg.MemberNumber);
                    var data = await DataConverter.EObjectToString(result);
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = data
                    }), $"Response_{wcr.Request}");
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The UsersReceivedAmmunitionItemsPerMonth command"), AfterAction = wcr.JsonMessage, Message = @$"UsersReceivedAmmunitionItemsPerMonth has been executed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "UpdateWalletTransactionHistory")
            {
                try
                {
                    // Listeners and the client both receive the repository's result, not the
                    // incoming record, so any values the repository fills in reach both.
                    var msg = await DataConverter.StringToEObject<WalletTransactionHistory>(wcr.JsonMessage);
                    var res = await DataRepository.AddOrUpdateWalletTransaction(msg);
                    App.Engine.MessageQueue.WalletWasRecharged(res);
                    var data = await DataConverter.EObjectToString(res);
                    // Data carries the stored transaction as produced by
                    // AddOrUpdateWalletTransaction.
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = data
                    }), $"Response_{wcr.Request}");
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The UpdateWalletTransactionHistory command"), AfterAction = wcr.JsonMessage, Message = @$"UpdateWalletTransactionHistory has been executed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch(Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "UpdateSalesDataHistory")
            {
                try
                {
                    var msg = await DataConverter.StringToEObject<SalesDataHistory>(wcr.JsonMessage);
                    // AddOrUpdateSalesRecord reports success as a bool. The history refresh is
                    // raised with the incoming record before that bool is checked, so listeners
                    // refresh even when the store reports false.
                    var resa = await DataRepository.AddOrUpdateSalesRecord(msg);
                    App.Engine.MessageQueue.RefreshSalesHandoutHistory(msg);
                    // A true result sends Successful and writes a log entry; false sends Failed
                    // and logs nothing. Several branches above send Success instead, so clients
                    // comparing Data must accept both words.
                    if(resa)
                    {
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{wcr.Request}",
                            Data = "Successful"
                        }), $"Response_{wcr.Request}");
                        LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The UpdateSalesDataHistory command"), AfterAction = wcr.JsonMessage, Message = @$"UpdateSalesDataHistory has been executed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                        await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                    }
                    else
                    {
                        // A false result from the store also keeps the Response_ prefixed
                        // RequestID, unlike the exception path below, which uses the bare name.
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{wcr.Request}",
                            Data = "Failed"
                        }), $"Response_{wcr.Request}");
                    }
                }
                catch (Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "UpdateAttendanceHistory")
            {
                try
                {
                    var msg = await DataConverter.StringToEObject<AttendanceHistory>(wcr.JsonMessage);
                    // Attendance history mirrors the sales branch: store it, publish the incoming
                    // record, then reply according to the bool returned by the store.
                    var resa = await DataRepository.AddOrUpdateAttendanceRecord(msg);
                    App.Engine.MessageQueue.AttendanceHistoryUpdated(msg);
                    // A true result leads to Successful plus a log entry. A false result sends
                    // Failed with no log entry.
                    if(resa)
                    {
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{wcr.Request}",
                            Data = "Successful"
                        }), $"Response_{wcr.Request}");
                        LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The UpdateAttendanceHistory command"), AfterAction = wcr.JsonMessage, Message = @$"UpdateAttendanceHistory has been executed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                        await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                    }
                    else
                    {
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = $"Response_{wcr.Request}",
                            Data = "Failed"
                        }), $"Response_{wcr.Request}");
                    }
                }
                catch(Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "RequestPdfFile")
            {
                try
                {
                    // The payload is saved as RequestData.json in the cache directory. The preview
                    // page receives the file's path, not its content.
                    var cachePath = Path.Combine(FileSystem.Current.CacheDirectory, "RequestData.json");
                    await File.WriteAllTextAsync(cachePath, wcr.JsonMessage);
                    // Navigation must run on the UI thread, so it is marshalled there and awaited,
                    // and the reply waits until GoToAsync completes. Shell.Current is used first,
                    // with AppShell.Current as the fallback, and the page receives the path under
                    // the key File.
                    await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() => (Shell.Current ?? AppShell.Current).GoToAsync("CreateUserPdfPreview", new Dictionary<string, object> { { "File", cachePath } }));
                    // Successful only confirms that navigation finished. It says nothing about
                    // whether a PDF was later produced.
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = "Successful"
                    }), $"Response_{wcr.Request}");
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The RequestPdfFile command"), AfterAction = wcr.JsonMessage, Message = @$"RequestPdfFile has been executed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch(Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "CreateWeaponPdf")
            {
                try
                {
                    // The generator's result either flags an existing database record or names a
                    // PDF in the cache directory through Data and FileName.
                    var command = await DataConverter.StringToEObject<CreateWeaponPdfRequest>(wcr.JsonMessage);
                    CreateWeaponPdfResponse response;
                    var result = await PdfGenerator.CreateWeaponPdfAsync(command);
                    // With an existing record no file is read and all three string fields are
                    // empty, so the client receives only the flag.
                    if (result.ExistingDatabaseRecord)
                    {
                        response = new CreateWeaponPdfResponse(result.ExistingDatabaseRecord, string.Empty,
                            string.Empty, string.Empty);
                    }
                    else
                    {
                        // Data is a path relative to the cache directory. The whole PDF is read
                        // into memory and Base64-encoded, so a 300,000-byte file becomes a
                        // 400,000-character string in the reply.
                        var pdfPath = Path.Combine(FileSystem.Current.CacheDirectory, result.Data);
                        var data = await File.ReadAllBytesAsync(pdfPath);
                        var responsePdf = Convert.ToBase64String(data);
                        response = new CreateWeaponPdfResponse(result.ExistingDatabaseRecord, string.Empty,
                            result.FileName, responsePdf);
                    }

                    // The success reply is the response object itself, while the failure reply
                    // below is a ClientServerRequestResponse with Data set to Failed. The client
                    // must tell the two shapes apart under the same Response_CreateWeaponPdf tag.
                    string messageResponse = JsonConvert.SerializeObject(response);
                    Send(messageResponse, $"Response_{wcr.Request}");
                    LogItem li = new()
                    {
                        ActionType = EAction.Save,
                        BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("CreateWeaponPdf"),
                        AfterAction = wcr.JsonMessage, Message = @$"CreateWeaponPdf has been executed",
                        NickName = MembershipDataModel.Nickname,
                        TimeStamp = DateTime.Now,
                        UserName = MembershipDataModel.UserName
                    };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch(Exception e)
                {
                    // Any exception, including a missing PDF file, is reported with the generic
                    // wrapper and a bare RequestID.
                    ClientServerRequestResponse ser = new(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    };
                    var messageResponse = JsonConvert.SerializeObject(ser);
                    Send(messageResponse, $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "CreateWeaponHandoutLabelsPdf")
            {
                try
                {
                    // Same flow as CreateWeaponPdf, using the label request and response types. An
                    // existing record yields empty fields; otherwise the PDF named by Data is read
                    // from the cache directory and Base64-encoded.
                    var command = await DataConverter.StringToEObject<CreateWeaponLabelsPdfRequest>(wcr.JsonMessage);
                    CreateWeaponLabelsPdfResponse response;
                    var result = await PdfGenerator.CreateWeaponLabelsPdfAsync(command);
                    if (result.ExistingDatabaseRecord)
                    {
                        response = new CreateWeaponLabelsPdfResponse(result.ExistingDatabaseRecord, string.Empty,
                            string.Empty, string.Empty);
                    }
                    else
                    {
                        // The file is read only when ExistingDatabaseRecord is false, so generated
                        // label PDFs must be in the cache directory by the time the generator
                        // returns.
                        var pdfPath = Path.Combine(FileSystem.Current.CacheDirectory, result.Data);
                        var data = await File.ReadAllBytesAsync(pdfPath);
                        var responsePdf = Convert.ToBase64String(data);
                        response = new CreateWeaponLabelsPdfResponse(result.ExistingDatabaseRecord, string.Empty,
                            result.FileName, responsePdf);
                    }

                    string messageResponse = JsonConvert.SerializeObject(response);
                    Send(messageResponse, $"Response_{wcr.Request}");
                    LogItem li = new()
                    {
                        ActionType = EAction.Save,
                        BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("CreateWeaponHandoutLabelsPdf"),
                        AfterAction = wcr.JsonMessage, Message = @$"CreateWeaponHandoutLabelsPdf has been executed",
                        NickName = MembershipDataModel.Nickname,
                        TimeStamp = DateTime.Now,
                        UserName = MembershipDataModel.UserName
                    };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch(Exception e)
                {
                    ClientServerRequestResponse ser = new(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    };
                    var messageResponse = JsonConvert.SerializeObject(ser);
                    Send(messageResponse, $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "CreateAmmunitionHandoutLabelsPdf")
            {
                try
                {
                    // Ammunition labels repeat the weapon-label pattern. Only the request type,
                    // the generator method and the response type differ.
                    var command = await DataConverter.StringToEObject<CreateAmmunitionLabelsPdfRequest>(wcr.JsonMessage);
                    CreateAmmunitionLabelsPdfResponse response;
                    var result = await PdfGenerator.CreateAmmunitionLabelsPdfAsync(command);
                    if (result.ExistingDatabaseRecord)
                    {
                        response = new CreateAmmunitionLabelsPdfResponse(result.ExistingDatabaseRecord, string.Empty,
                            string.Empty, string.Empty);
                    }
                    else
                    {
                        var pdfPath = Path.Combine(FileSystem.Current.CacheDirectory, result.Data);
                        var data = await File.ReadAllBytesAsync(pdfPath);
                        var responsePdf = Convert.ToBase64String(data);
                        response = new CreateAmmunitionLabelsPdfResponse(result.ExistingDatabaseRecord, string.Empty,
                            result.FileName, responsePdf);
                    }

                    // As in the other PDF branches, the success body is the bare response object,
                    // not a ClientServerRequestResponse.
                    string messageResponse = JsonConvert.SerializeObject(response);
                    Send(messageResponse, $"Response_{wcr.Request}");
                    LogItem li = new()
                    {
                        ActionType = EAction.Save,
                        BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("CreateAmmunitionHandoutLabelsPdf"),
                        AfterAction = wcr.JsonMessage, Message = @$"CreateAmmunitionHandoutLabelsPdf has been executed",
                        NickName = MembershipDataModel.Nickname,
                        TimeStamp = DateTime.Now,
                        UserName = MembershipDataModel.UserName
                    };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch(Exception e)
                {
                    ClientServerRequestResponse ser = new(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    };
                    var messageResponse = JsonConvert.SerializeObject(ser);
                    Send(messageResponse, $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "GetCostHistory")
            {
                try
                {
                    // The member's nickname is looked up first. It is passed with the member
                    // number and date range as one tuple to the cost-history PDF generator.
                    var request = await DataConverter.StringToEObject<GetCostHistoryRequest>(wcr.JsonMessage);
                    var nickname = await DataRepository.GetMemberNickname(request.MemberNumber);
                    var pdf = await new PdfGenerator().CreatePdfGetCostHistoryAsync((request.MemberNumber, nickname, request.FromDate, request.ToDate));
                    // Unlike the weapon PDF branches, there is no existing-record case: the
                    // generated file is always read and returned.
                    var pdfPath = Path.Combine(FileSystem.Current.CacheDirectory, pdf.Data);
                    var data = await File.ReadAllBytesAsync(pdfPath);
                    var response = Convert.ToBase64String(data);
                    GetCostHistoryResponse msg = new();
                    msg.Pdf = response;
                    msg.FileName = pdf.FileName;
                    // An empty Error marks success. On failure the client receives a
                    // ClientServerRequestResponse instead of a GetCostHistoryResponse.
                    msg.Error = string.Empty;
                    string messageResponse = JsonConvert.SerializeObject(msg);
                    Send(messageResponse, $"Response_{wcr.Request}");
                    LogItem li = new()
                    {
                        ActionType = EAction.Save,
                        BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("GetCostHistory"),
                        AfterAction = wcr.JsonMessage, Message = @$"GetCostHistory has been executed",
                        NickName = MembershipDataModel.Nickname,
                        TimeStamp = DateTime.Now,
                        UserName = MembershipDataModel.UserName
                    };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch(Exception e)
                {
                    ClientServerRequestResponse ser = new(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    };
                    var messageResponse = JsonConvert.SerializeObject(ser);
                    Send(messageResponse, $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "GetUserNickname")
            {
                try
                {
                    // The reply holds only the looked-up nickname, wrapped in
                    // GetUserNicknameResponse with an empty Error.
                    var request = await DataConverter.StringToEObject<GetUserNicknameRequest>(wcr.JsonMessage);
                    var nickname = await DataRepository.GetMemberNickname(request.MemberNumber);
                    GetUserNicknameResponse msg = new();
                    msg.Nickname = nickname;
                    msg.Error = string.Empty;
                    string messageResponse = JsonConvert.SerializeObject(msg);
                    Send(messageResponse, $"Response_{wcr.Request}");
                    // This log entry's NickName is the looked-up member's nickname, whereas every
                    // other branch logs MembershipDataModel.Nickname.
                    LogItem li = new()
                    {
                        ActionType = EAction.Save,
                        BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The GetUserNickname command"),
                        AfterAction = wcr.JsonMessage, Message = @$"GetUserNickname has been executed",
                        NickName = nickname,
                        TimeStamp = DateTime.Now,
                        UserName = MembershipDataModel.UserName
                    };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                    ClientServerRequestResponse ser = new(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    };
                    var messageResponse = JsonConvert.SerializeObject(ser);
                    Send(messageResponse, $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "CachedReadyForOfflineShooterRegularityChecker")
            {
                try
                {
                    // The payload is cached under a fixed file name. Any existing copy is deleted
                    // before the new one is written, and the write happens before parsing, so even
                    // an unparsable payload replaces the cached file.
                    var path = Path.Combine(FileSystem.Current.CacheDirectory, "Cached_Regularity_checker.MedLog.Finance.conf");
                    if (File.Exists(path))
                        File.Delete(path);
                    await File.WriteAllTextAsync(path, wcr.JsonMessage);
                    var request = await DataConverter.StringToEObject<CachedReadyForOfflineShooterRegularityChecker>(wcr.JsonMessage);
                    // PrincipalMemberNumber selects whose nickname goes into the report. The
                    // finished PDF is read back from the cache directory and returned as Base64.
                    var nickname = await DataRepository.GetMemberNickname(request.PrincipalMemberNumber);
                    var pdf = await new PdfGenerator().CreatePdfForShooterRegularityCheckerReport(request, nickname);
                    var pdfPath = Path.Combine(FileSystem.Current.CacheDirectory, pdf.Data);
                    var data = await File.ReadAllBytesAsync(pdfPath);
                    var response = Convert.ToBase64String(data);
                    CachedReadyForOfflineShooterRegularityCheckerPdfResponse msg = new();
                    msg.Pdf = response;
                    msg.FileName = pdf.FileName;
                    msg.Error = string.Empty;
                    string messageResponse = JsonConvert.SerializeObject(msg);
                    // The reply uses its own response type, with Pdf, FileName and an empty Error,
                    // rather than the ClientServerRequestResponse wrapper.
                    Send(messageResponse, $"Response_{wcr.Request}");
                    LogItem li = new()
                    {
                        ActionType = EAction.Save,
                        BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The CachedReadyForOfflineShooterRegularityChecker command"),
                        AfterAction = wcr.JsonMessage, Message = @$"CachedReadyForOfflineShooterRegularityChecker has been executed",
                        NickName = MembershipDataModel.Nickname,
                        TimeStamp = DateTime.Now,
                        UserName = MembershipDataModel.UserName
                    };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                    ClientServerRequestResponse ser = new(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    };
                    var messageResponse = JsonConvert.SerializeObject(ser);
                    Send(messageResponse, $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "UpdateCaliber")
            {
                try
                {
                    var msg = await DataConverter.StringToEObject<Caliber>(wcr.JsonMessage);
                    // SaveCaliberIfNotExistsAsync returns a caliber, and that result is what
                    // listeners and the reply receive. The log's AfterAction still records the
                    // incoming payload.
                    var res = await DataRepository.SaveCaliberIfNotExistsAsync(msg);
                    App.Engine.MessageQueue.CaliberUpdated(res);
                    var data = await DataConverter.EObjectToString(res);
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = data
                    }), $"Response_{wcr.Request}");
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The UpdateCaliber command"), AfterAction = wcr.JsonMessage, Message = @$"UpdateCaliber has been executed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch(Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "UpdateWeaponCategory")
            {
                try
                {
                    var msg = await DataConverter.StringToEObject<WeaponCategory>(wcr.JsonMessage);
                    // Weapon categories follow the caliber pattern: save if absent, publish the
                    // stored category, and return it serialized in Data.
                    var res = await DataRepository.SaveWeaponCategoryIfNotExistsAsync(msg);
                    App.Engine.MessageQueue.WeaponCategoryChanged(res);
                    var data = await DataConverter.EObjectToString(res);
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = data
                    }), $"Response_{wcr.Request}");
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The UpdateWeaponCategory command"), AfterAction = wcr.JsonMessage, Message = @$"UpdateWeaponCategory has been executed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch(Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "SaveWeaponHandoutHistory")
            {
                try
                {
                    var msg = await DataConverter.StringToEObject<SaveWeaponHandoutHistoryRequest>(wcr.JsonMessage);
                    // The handout is saved from three fields of the request. The result carries
                    // Error, Success and optional item and history objects, flagged by HasItem and
                    // HasHistory.
                    var res = await DataRepository.SaveWeaponHistoryRecord(msg.HandoutId, msg.ReturnWeapon, msg.EmployeeNumber);
                    App.Engine.MessageQueue.WeaponHandoutHistoryReceived();
                    SaveWeaponHandoutHistoryResponse rsp = new()
                    {
                        Error = res.Error,
                        Success = res.Success
                    };
                    // Missing parts are sent as empty strings rather than null. Each present part
                    // is serialized to a string inside rsp, rsp is serialized again into Data, and
                    // that wrapper is serialized once more, so the client must unpack three nested
                    // layers of JSON text.
                    if(res.HasItem)
                        rsp.HandoutItem = await DataConverter.EObjectToString(res.EquipmentHandoutItem);
                    else
                        rsp.HandoutItem = string.Empty;
                    if (res.HasHistory)
                        rsp.HandoutHistory = await DataConverter.EObjectToString(res.EquipmentHandoutHistory);
                    else
                        rsp.HandoutHistory = string.Empty;
                    var data = await DataConverter.EObjectToString(rsp);
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = data
                    }), $"Response_{wcr.Request}");
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The SaveWeaponHandoutHistory command"), AfterAction = wcr.JsonMessage, Message = @$"SaveWeaponHandoutHistory has been executed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch(Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "SaveWeapon")
            {
                try
                {
                    var msg = await DataConverter.StringToEObject<Weapon>(wcr.JsonMessage);
                    var res = await DataRepository.SaveWeaponAsync(msg);
                    // A saved weapon raises WeaponHandoutHistoryReceived, the same notification
                    // the handout branch uses. The weapon returned by SaveWeaponAsync becomes the
                    // reply Data.
                    App.Engine.MessageQueue.WeaponHandoutHistoryReceived();
                    var data = await DataConverter.EObjectToString(res);
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = data
                    }), $"Response_{wcr.Request}");
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The SaveWeapon command"), AfterAction = wcr.JsonMessage, Message = @$"SaveWeapon has been executed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "UpdateAmmunitionCategory")
            {
                try
                {
                    var msg = await DataConverter.StringToEObject<AmmunitionCategories>(wcr.JsonMessage);
                    // Ammunition categories are saved only if absent, and the stored category is
                    // published and returned, as in the weapon category branch.
                    var res = await DataRepository.SaveAmmunitionCategoryIfNotExistsAsync(msg);
                    App.Engine.MessageQueue.AmmunitionCategoryChanged(res);
                    var data = await DataConverter.EObjectToString(res);
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = data
                    }), $"Response_{wcr.Request}");
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The UpdateCaliber command"), AfterAction = wcr.JsonMessage, Message = @$"UpdateAmmunitionCategory has been executed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "SaveAmmunition")
            {
                try
                {
                    var msg = await DataConverter.StringToEObject<Ammunition>(wcr.JsonMessage);
                    var res = await DataRepository.SaveAmmunitionAsync(msg);
                    // Saving ammunition also raises WeaponHandoutHistoryReceived, so the same
                    // listeners refresh after weapon, ammunition and handout changes.
                    App.Engine.MessageQueue.WeaponHandoutHistoryReceived();
                    var data = await DataConverter.EObjectToString(res);
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = data
                    }), $"Response_{wcr.Request}");
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The SaveAmmunition command"), AfterAction = wcr.JsonMessage, Message = @$"SaveAmmunition has been executed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
            else if (wcr.Request == "SaveCaliberType")
            {
                try
                {
                    // The SaveCaliberType payload is parsed as a Target and stored with
                    // SaveTargetAsync. The saved target is published through
                    // CaliberTypeSytarexCardUpdated and returned in Data.
                    var msg = await DataConverter.StringToEObject<Target>(wcr.JsonMessage);
                    var res = await DataRepository.SaveTargetAsync(msg);
                    App.Engine.MessageQueue.CaliberTypeSytarexCardUpdated(res);
                    var data = await DataConverter.EObjectToString(res);
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{wcr.Request}",
                        Data = data
                    }), $"Response_{wcr.Request}");
                    LogItem li = new() { ActionType = EAction.Save, BeforeAction = Newtonsoft.Json.JsonConvert.SerializeObject("The SaveCaliberType command"), AfterAction = wcr.JsonMessage, Message = @$"ShootersSaveCaliberTypedata has been executed", NickName = MembershipDataModel.Nickname, TimeStamp = DateTime.Now, UserName = MembershipDataModel.UserName };
                    await InformationHandlerWcNrA.WriteLogFileEncryptedAsync(li);
                }
                catch (Exception e)
                {
                    // As in the other repository-backed branches, any exception from parsing,
                    // saving, publishing or logging ends here, with a Failed reply under the bare
                    // request name.
                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = wcr.Request,
                        Data = "Failed"
                    }), $"Response_{wcr.Request}");
                }
            }
        }
    }
}
