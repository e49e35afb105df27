/*
 * Dispatches one decoded client request from a TLS connection to the matching database or mail
 * operation, then writes a JSON reply back on the same SslStream. ProcessRequest switches on the
 * request's RequestType string. Most cases read JSON from request.Data or cast request.Criteria,
 * call a static model method against the shared SQLite async connection, and serialize the result
 * into the response string, which starts as "success". After the switch a ClientServerResponse
 * envelope is built and sent, and 0 is returned. The connect handshake sends its own reply and
 * returns 99, and several failure paths return 1 without sending anything.
 */
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Infrastructure;
using PrinoVex.Mail;
using PrinoVex.Mail.Models;
using PrinoVex.Models;
using Microsoft.Maui.Dispatching;
using Newtonsoft.Json;
using AttendanceStatusTypes = PrinoVex.Database.AttendanceStatusTypes;
using AttendanceTypes = PrinoVex.Database.AttendanceTypes;
using UserTagTypes = PrinoVex.Database.UserTagTypes;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    /// <summary>
    /// The return value tells the caller what happened to the reply. It is 0 after the common
    /// envelope was sent, 99 after the connect handshake sent its own DataResponse, and 1 when a
    /// save or application path failed and nothing was written to the stream. An exception from a
    /// case without its own try block leaves this method with no reply sent at all.
    /// </summary>
    private async Task<int> ProcessRequest(ClientServerRequest request, SslStream sslStream,
        CancellationToken cancellationToken)
    {
        // This is the default reply payload. Any case that breaks without reassigning it sends
        // "success" to the client, including an unmatched RequestType, a failed null check on
        // Criteria, or a swallowed exception.
        string response = "success";

        
        // Request types are matched as strings. A break inside a try block leaves the whole
        // switch, not just the try, so control reaches the common send below unless the case
        // returns.
        switch (request.RequestType)
        {
            case "RequestConnect":
            {
                var item = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(request.Data) ?? new RequestLiveSyncClientConnect();
            
                // The handshake ships the full caliber type list so the client has it right after
                // connecting. There is no try here, so a database failure propagates to the caller
                // and no reply is sent.
                var caliberTypes = await CaliberTypes.GetAllAsync(DbContext.DbContext.SqLiteAsyncConnection);
                var extraData = JsonConvert.SerializeObject(caliberTypes);
                
                // DataResponse has a different shape from the ClientServerResponse sent at the
                // end: the caliber list travels as a JSON string in ExtraData, while Data carries
                // "success".
                var dataResponse = new DataResponse
                {
                    RequestType = request.RequestType,
                    ExtraData = extraData,
                    Data = response
                };
            
                var messageExtra = JsonConvert.SerializeObject(dataResponse);
                await TcpSslServer.Send(sslStream, messageExtra);
                // Returning here skips the common envelope, so the client receives exactly one
                // message for the connect request; 99 marks this path for the caller.
                return 99;
            }
            case RequestTypes.Ammunition.GetAll:
            {
                try
                {
                    // This is the pattern shared by the GetAll cases: load every row through the
                    // shared connection and serialize the list. If loading throws, the empty catch
                    // leaves response as "success".
                    var state = await Ammunition.GetAllAsync(DbContext.DbContext.SqLiteAsyncConnection);
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            case RequestTypes.Ammunition.Save:
            {
                try
                {
                    // The reply serializes the same instance after SaveAsync has run, so any
                    // change SaveAsync makes to that object is what the client gets back.
                    var state = JsonConvert.DeserializeObject<Ammunition>(request.Data) ?? new Ammunition();
                    await Ammunition.SaveAsync(DbContext.DbContext.SqLiteAsyncConnection, state);
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            case RequestTypes.AmmunitionCategories.GetAll:
            {
                try
                {
                    var state = await AmmunitionCategories.GetAllAsync(DbContext.DbContext.SqLiteAsyncConnection);
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            case RequestTypes.AmmunitionCategories.Save:
            {
                try
                {
                    var state = JsonConvert.DeserializeObject<AmmunitionCategories>(request.Data) ?? new AmmunitionCategories();
                    await AmmunitionCategories.SaveAsync(DbContext.DbContext.SqLiteAsyncConnection, state);
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            case RequestTypes.Attendance.Get:
            {
                try
                {
                    // A missing Criteria breaks out of the switch before the cast, so the client
                    // receives "success" instead of a result list. A Criteria of another type
                    // throws InvalidCastException in the cast, which the empty catch swallows with
                    // the same outcome.
                    if (request.Criteria  == null) break;
                    var criteria = (AttendanceCriteria)request.Criteria;
                    var state = await Attendance.Get(criteria);
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            case RequestTypes.Attendance.Save:
            {
                try
                {
                    var state = JsonConvert.DeserializeObject<Attendance>(request.Data) ?? new Attendance();
                    // Records sent without a member id are attributed to the member who made the
                    // request; a non-empty id supplied in the payload is kept.
                    state.MemberRowGuid = state.MemberRowGuid == Guid.Empty ? request.MemberRowGuid : state.MemberRowGuid;
                    if (!string.IsNullOrEmpty(state.AttendanceDate))
                    {
                        // The string date is converted with DateTime.Parse, which uses the current
                        // culture. An unparsable value throws FormatException, which lands in the
                        // catch and returns 1 without a reply.
                        state.DatetimeAttendanceDate = DateTime.Parse(state.AttendanceDate);
                    }
                    // The creator name falls back to the requesting user's full name only when the
                    // payload left it null or empty.
                    if (string.IsNullOrEmpty(state.UserCreateFullname)) 
                        state.UserCreateFullname = request.UserFullName;
                    
                    // The reply carries the value returned by Attendance.Save, not the posted
                    // object.
                    var save = await Attendance.Save(state);
                    response = JsonConvert.SerializeObject(save);
                }
                catch
                {
                    // Any failure in this case ends the request with 1, and no reply of any kind
                    // is written to the stream.
                    return 1;
                }
                break;
            }
            
            case RequestTypes.AttendanceHistory.Get:
            {
                    try
                {
                    // This uses the same guard as the Attendance lookup: a null Criteria yields
                    // "success", and a mismatched type is swallowed after the cast fails.
                    if (request.Criteria  == null) break;
                    var criteria = (AttendanceHistoryCriteria)request.Criteria;
                    var state = await AttendanceHistory.Get(criteria);
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            case RequestTypes.AttendanceHistory.Save:
            {
                try
                {
                    // Items are added one at a time rather than as one batch. If the third of five
                    // throws, the first two stay stored, the rest are skipped, and the reply is
                    // still "success".
                    var items = JsonConvert.DeserializeObject<List<AttendanceHistory>>(request.Data) ?? new List<AttendanceHistory>();
                    
                    foreach (var  item in items)
                    {
                        await AttendanceHistory.AddAsync(item);
                    }
                    response = JsonConvert.SerializeObject(items);
                }
                catch
                {
            
                }
                break;
            }
            case RequestTypes.AttendanceStatusTypes.GetAll:
            {
                try
                {
                    var state = await AttendanceStatusType.GetAllAsync(DbContext.DbContext.SqLiteAsyncConnection);
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            case RequestTypes.AttendanceStatusTypes.Save:
            {
                try
                {
                    var state = JsonConvert.DeserializeObject<AttendanceStatusType>(request.Data) ?? new AttendanceStatusType();
                    await AttendanceStatusType.AddAsync(state);
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            case RequestTypes.CaliberTypes.GetAll:
            {
                try
                {
                    var state = await CaliberTypes.GetAllAsync(DbContext.DbContext.SqLiteAsyncConnection);
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            case RequestTypes.CaliberTypes.Save:
            {
                try
                {
                    // Caliber type and caliber saves go through AddAsync with the shared
                    // connection and echo the posted item back.
                    var item = JsonConvert.DeserializeObject<CaliberTypes> (request.Data) ?? new CaliberTypes();
                    await CaliberTypes.AddAsync(DbContext.DbContext.SqLiteAsyncConnection,item);
                    response = JsonConvert.SerializeObject(item);
            
                }
                catch
                {
            
                }
            
                break;
            }
            case RequestTypes.CanteenItems.GetAll:
            {
                try
                {
                    var state = await CanteenItems.GetAllAsync(DbContext.DbContext.SqLiteAsyncConnection);
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            case RequestTypes.CanteenItems.GetCanteenIncome:
            {
                try
                {
                    var state = await CanteenItems.GetCanteenIncome();
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            case RequestTypes.CanteenItems.UpdateStock:
            {
                try
                {
                    var item = JsonConvert.DeserializeObject<CanteenItems>(request.Data) ?? new CanteenItems();
                    // The stock update result is not put in the reply. The client receives
                    // "success" here whether or not UpdateStock threw.
                    await CanteenItems.UpdateStock(DbContext.DbContext.SqLiteAsyncConnection,item);
                }
                catch
                {
            
                }
                break;
            }

            case RequestTypes.Caliber.GetAll:
            {
                try
                {
                    var state = await Caliber.GetAllAsync(DbContext.DbContext.SqLiteAsyncConnection);
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            case RequestTypes.Caliber.Save:
            {
                try
                {
                    var item = JsonConvert.DeserializeObject<Caliber> (request.Data) ?? new Caliber();
                    await Caliber.AddAsync(DbContext.DbContext.SqLiteAsyncConnection,item);
                    response = JsonConvert.SerializeObject(item);
            
                }
                catch
                {
            
                }
            
                break;
            }
            
            case RequestTypes.Handout.Save:
            {
                try
                {
                    var item = JsonConvert.DeserializeObject<SaveWeaponResponse>(request.Data) ?? new SaveWeaponResponse();
                    response = JsonConvert.SerializeObject(item);
                }
                catch
                {
            
                }
                break;
            }
            
            case RequestTypes.SytarexCards.GetAll:
            {
                try
                {
                    var state = await SytarexCards.GetAllAsync(DbContext.DbContext.SqLiteAsyncConnection);
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            
            // Both labels run the same body, which reads the SytarexResults matching the criteria
            // cast from request.Criteria.
            case RequestTypes.SytarexCodeResult.Save:
            case RequestTypes.SytarexCodeResult.Get:
            {
                try
                {
                    // The null-forgiving operator performs no check: a null Criteria casts to null
                    // and reaches GetAsync as null.
                    var criteria = (SytarexResultsCriteria)request.Criteria!;
                    var state = await SytarexResults.GetAsync(DbContext.DbContext.SqLiteAsyncConnection,criteria);
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            
            case RequestTypes.SytarexTypes.Get:
            {
                try
                {
                    var state = await SytarexTypes.GetAllAsync(DbContext.DbContext.SqLiteAsyncConnection);
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            case RequestTypes.IntroduceeRegister.Get:
            {
                // This case has no try block. The null check sends "success", but a failing cast
                // or query propagates out of ProcessRequest and no reply is sent.
                if (request.Criteria == null) break;
                    var criteria = (IntroduceeRegisterCriteria)request.Criteria ;
                    var state = await IntroduceeRegister.GetAsync(criteria);
                    response = JsonConvert.SerializeObject(state);
            
                break;
            }
            case RequestTypes.MemberCategories.GetAll:
            {
                try
                {
                    
                    // MemberCategories.GetAllAsync is called without a connection argument, unlike
                    // the GetAll calls above. The caught exception is not used, and response stays
                    // "success" on failure.
                    var state = await MemberCategories.GetAllAsync();
                    response = JsonConvert.SerializeObject(state);
            
                    
                }
                catch ( Exception ex)
                {
            
                }
            
                break;
            }
            case RequestTypes.NewMemberApplication.Create:
            {
                try
                {
                     var item = JsonConvert.DeserializeObject<ApplicantRequest>(request.Data) ?? new ApplicantRequest();
            
                    // The required fields are first name, last name, address, city, zip code,
                    // phone number, email and gender, plus a birth date other than
                    // DateTime.MinValue. Any empty one returns 1, with no insert and no reply. A
                    // null string field throws NullReferenceException on Length, which the outer
                    // catch also turns into 1.
                    if(item.FirstName.Length == 0 || item.Address.Length == 0 || item.LastName.Length == 0 || item.City.Length == 0 || item.PhoneNr.Length == 0 || item.Mail.Length == 0
                       || item.Zipcode.Length == 0 || item.BirthDate == DateTime.MinValue || item.LastName.Length == 0 || item.Gender.Length == 0  )
                    {
                        return 1;
                    }
            
                    // Status, Source and ModifiedBy are forced to 0 whatever the client sent. Both
                    // timestamps are set to the server's local time, so every new application is
                    // stored with the same starting values.
                    item.Status = 0;
                    item.Source = 0;
                    item.ModifiedBy = 0;
                    item.ModifiedDateTime = DateTime.Now;
                    item.CreateDateTime = DateTime.Now;
                   
                    
                    // Once this insert succeeds, the applicant row stays stored even if a later
                    // mail or save throws. The catch then returns 1, so a client that resends the
                    // same request goes through this insert again.
                    await DbContext.DbContext.SqLiteAsyncConnection.InsertAsync(item);
                    // Everything below depends on the insert having left a positive Id on the
                    // item. With Id still 0, the case breaks and the client receives "success"
                    // with no mail sent.
                    if (item.Id > 0)
                    {
                        // Both mail templates below are filled from this single MEMBER-NAME entry.
                        var replacements = new Dictionary<string, string>
                        {
                            { "MEMBER-NAME", item.FirstName },
                        };
        
                        var replacementsLogin = new Dictionary<string, string>
                        {
                            { "{{MEMBER-NAME}}", item.FirstName },
                            { "{{MEMBER-ADDRESS}}",item.Address },
                            { "{{MEMBER_ZIPCODE}}",item.Zipcode },
                            { "{{MEMBER_CITY}}",item.City },
                            { "{{MEMBER_INCOME_TYPE}}",item.Income },
                            { "{{MEMBER_GENDER}}",item.Gender },
                            { "{{MEMBER_PHONENR}}",item.PhoneNr },
                            { "{{MEMBER_EMAIL_ADDRESS}}",item.Mail },
                            { "{{MEMBER_IDCARD_NUMBER}}",item.IdCardNumber },
                            { "{{MEMBER_BIRTHDATE}}",$"{item.BirthDate}" }
                           
                        };
        
                        // Templates are read from disk for every application.
                        // AppEnvironment.ResourceFilesPath is concatenated directly with the file
                        // name, so it must end with a separator. A missing file throws and ends
                        // the case with 1.
                        var template = File.ReadAllText($"{AppEnvironment.ResourceFilesPath}EmailTemplateFormMemberRequest.html");
                        var messageMemberRequest = StaticFunctions.ReplaceAll(template, replacements);
        
        
                        // The first message goes to a fixed board mailbox, with its display name
                        // supplied through RecipientNames keyed by the same address.
                        string[] receipients = ["board@club.example"];
                        var recipientNames = new Dictionary<string, string>
                        {
                            { "board@club.example", "Club Board" },
                        };
        
                        // Sender and UserName both come from the EmailBasisNoReply1 setting, which
                        // is read again for each mail.
                        var mail = new SendMailModel
                        {
                            Body = messageMemberRequest,
                            Recipients = receipients,
                            Sender = Settings.GetSetting(SettingNames.EmailBasisNoReply1),
                            UserName = Settings.GetSetting(SettingNames.EmailBasisNoReply1),
                            RecipientNames = recipientNames
                        };
                        // Sends are awaited in order: the board mail first, then the applicant's
                        // confirmation. If the first send throws, the applicant gets no mail and
                        // the pending member record is not created.
                        await SefMail.SendEmailStatusAccountOpgehoogdAsync(mail);
        
        
                        var templateApplyMember = File.ReadAllText($"{AppEnvironment.ResourceFilesPath}EmailTemplateApplyMember.html");
                        var messageApplyMember = StaticFunctions.ReplaceAll(templateApplyMember, replacements);
        
        
                        // The confirmation goes to the address the applicant entered, with
                        // FullName as the display name. Because Mail was checked for length above,
                        // the dictionary key is never empty.
                        string[] receipientsApplyMember = [item.Mail];
                        var recipientNamesApplyMember = new Dictionary<string, string>
                        {
                            { item.Mail, item.FullName },
                        };
        
                        var mailApplyMember = new SendMailModel
                        {
                            Body = messageApplyMember,
                            Recipients = receipientsApplyMember,
                            Sender = Settings.GetSetting(SettingNames.EmailBasisNoReply1),
                            UserName = Settings.GetSetting(SettingNames.EmailBasisNoReply1),
                            RecipientNames = recipientNamesApplyMember
                        };
                        await SefMail.SendEmailStatusAccountOpgehoogdAsync(mailApplyMember);
            
            
                        // Builds the pending member from the application. The secondary phone and
                        // email repeat the primary ones, MemberNumber is 0, UserRowGuid is empty,
                        // UserApprove is blank and TotalContribution is zero. Source copies
                        // item.Source, which was reset to 0 above. The tag type is always IdNfc,
                        // while the tag value comes from the applicant.
                        var itemMemberPendingToAccept = new MemberApprove
                        {
                            IdCardNumber = item.IdCardNumber,
                            ZipCode = item.Zipcode,
                            NewMember = true,
                            Address = item.Address,
                            Gender = item.Gender,
                            IncomeType = item.Income,
                            City = item.City,
                            PhoneNr = item.PhoneNr,
                            PhoneNrSecondary = item.PhoneNr,
                            UserApprove = "",
                            Email = item.Mail,
                            EmailSecondary = item.Mail,
                            DatetimeBirthDate = item.DatetimeBirthDate,
                            Firstname = item.FirstName,
                            Name = item.LastName,
                            CreateDateTime = DateTime.Now,
                            ModifiedDateTime = DateTime.Now,
                            MemberNumber = 0,
                            UserRowGuid = Guid.Empty,
                            SourceFormApplicant = item.SourceFormApplicant,
                            SourceFormExtraInfo = item.SourceFormExtraInfo,
                            Introducee = item.Introducee,
                            HalfWayExtra = item.HalfWayExtra,
                            LiveAgendaNotification = item.LiveAgendaNotification,
                            Charity = item.Charity,
                            NotifyViaEmail = item.NotifyViaEmail,
                            NotifyViaWhatsapp = item.NotifyViaWhatsapp,
                            Ultimate = item.Ultimate,
                            Youth = item.Youth,
                            Mongers = item.Mongers,
                            Extra = item.Extra,
                            ExtraValue = item.ExtraValue,
                            MemberType = item.MemberType,
                            UserTagType = UserTagTypes.IdNfc,
                            UserTagValue = item.UserTagValue,
                            Source = item.Source,
                            Remarks = item.Remarks,
                            TotalContribution = 0M
                        };
                        
                        // try create in calendar
                        if ((ApplicantSelectableMemberTypes)item.MemberType == ApplicantSelectableMemberTypes.Ultimate)
                        {
                            // A calendar event is attempted only when the applicant's MemberType,
                            // cast to ApplicantSelectableMemberTypes, is Ultimate. Any failure is
                            // swallowed and leaves AgendaId at its default, so the member record
                            // is still saved.
                            try
                            {
                                var sefAgenda = new SefAgenda();
                                itemMemberPendingToAccept.AgendaId = await sefAgenda.AddEventOnCalendarUltimateMember(item);
                                
                            }
                            catch { }
                        }
                        // The pending member is saved last, after both mails, through the shared
                        // connection. For a successful application the reply is the unchanged
                        // "success".
                        await itemMemberPendingToAccept.SaveAsync(DbContext.DbContext.SqLiteAsyncConnection);
            
                    }
                   
                    
                }
                catch
                {
                    // Null fields, template reads, mail sends, the insert and the final save all
                    // end here when they fail, returning 1 with no reply to the client.
                    return 1;
                }
            
                break;
            }

            case RequestTypes.Members.RequestChangeDaysActiveSchedule:
            {
                // Deserialization sits outside the try, so malformed Data throws out of
                // ProcessRequest with no reply; only the controller call is guarded.
                var item = JsonConvert.DeserializeObject<RequestChangeDaysActiveSchedule>(request.Data) ?? new RequestChangeDaysActiveSchedule();
            
                try
                {
                    // The schedule change is handed to a BrivevioMembersController created for
                    // this request, and its returned result becomes the reply.
                    var syncClient = new BrivevioMembersController();
                    var res = await syncClient.RequestChangeDaysActiveSchedule(item);
                    response = JsonConvert.SerializeObject(res);
                }
                catch
                {
            
                }
                break;
            }
            case RequestTypes.NewMemberApplication.GetAll:
            {
                try
                {
                    // Criteria is cast without a null check. A wrong type throws in the cast, and
                    // the empty catch leaves "success" as the reply.
                    var criteria = (ApplicantCriteria)request.Criteria! ;
                    var state = await Applicant.GetAllAsync(criteria);
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            case RequestTypes.NewMemberApplication.Get:
            {
                try
                {
                    var criteria = (ApplicantCriteria)request.Criteria! ;
                    var state = await Applicant.GetAsync(criteria);
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            
            
            case RequestTypes.Orders.Save:
            {
                try
                {
                    var state = JsonConvert.DeserializeObject<Orders>(request.Data) ?? new Orders();
                    // The reply carries the value SaveAsync returns rather than the posted object,
                    // as in the Attendance and UserTags saves.
                    var save = await Orders.SaveAsync(state);
                    response = JsonConvert.SerializeObject(save);
                }
                catch
                {
            
                }
                break;
            }
            case RequestTypes.Registrator.GetRake:
            case RequestTypes.Code.Save:
            {
                // These two request types are only acknowledged with "success"; no data is read or
                // stored for them.
                response = "success";
                break;
            }
            
            case RequestTypes.Sales.Save:
            {
                try
                {
                    var state = JsonConvert.DeserializeObject<SalesData>(request.Data) ?? new SalesData();
                    await SalesData.SaveAsync(state);
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            
            case RequestTypes.Setting.Get:
            {
                // There is no try here: a failing cast or settings lookup propagates to the caller
                // and no reply is sent. A new SettingsController is created for each request.
                var syncClient = new SettingsController();
                var settings = await syncClient.GetSettings((UserSettingsCriteria)request.Criteria!);
                
                response = JsonConvert.SerializeObject(settings);
                break;
            }
            
            case RequestTypes.Shooter.GetAll:
            {
                try
                {
                    var state = JsonConvert.DeserializeObject<Shooter>(request.Data) ?? new Shooter();
                    var criteria = (ShooterCriteria)request.Criteria! ;
                    var result = await Shooter.GetAllAsync(criteria);
                    response = JsonConvert.SerializeObject(result);
                }
                catch
                {
            
                }
                break;
            }

             case RequestTypes.Shooter.Get:
            {
                try
                {
                    var state = JsonConvert.DeserializeObject<Shooter>(request.Data) ?? new Shooter();
                    var criteria = (ShooterCriteria)request.Criteria! ;
                    var result = await Shooter.GetAsync(criteria);
                    response = JsonConvert.SerializeObject(result);
                }
                catch
                {
            
                }
                break;
            }
            
            case RequestTypes.Target.Save:
            {
                try
                {
                    var item = JsonConvert.DeserializeObject<Target>(request.Data) ?? new Target();
                     await Target.SaveAsync(DbContext.DbContext.SqLiteAsyncConnection,item);
                    response = JsonConvert.SerializeObject(item);
                }
                catch
                {
            
                }
                break;
            }

            case RequestTypes.UserTags.Get:
            {
                // This case is unguarded like the settings case, so an exception from the cast or
                // from GetAsync leaves ProcessRequest without a reply.
                var criteria = (UserTagsCriteria)request.Criteria! ;
                var state = await UserTags.GetAsync(criteria );
                response = JsonConvert.SerializeObject(state);
                break;
            }
            case RequestTypes.UserTags.Save:
            {
                try
                {
                    var state = JsonConvert.DeserializeObject<UserTags>(request.Data) ?? new UserTags();
                    var save = await UserTags.SaveAsync(state);
                    response = JsonConvert.SerializeObject(save);
                }
                catch
                {
            
                }
                break;
            }
            
            case RequestTypes.UserTagsTypes.GetAll:
            {
                try
                {
                    // The type is written out in full because UserTagTypes in this file is the
                    // alias for the PrinoVex.Database type, not this model.
                    var state = await PrinoVex.Database.Models.UserTagTypes.GetAllAsync(DbContext.DbContext.SqLiteAsyncConnection);
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            case RequestTypes.UserRoles.GetAll:
            {
                try
                {
                    var state = await UserRoles.GetAllAsync();
                    response = JsonConvert.SerializeObject(state);
                }
                catch
                {
            
                }
                break;
            }
            case RequestTypes.WalletTransactionHistory.Save:
            {
                try
                {
                    // Each transaction without a member id is attributed to the requester before
                    // it is saved. Items are saved one by one, so if the second of three throws,
                    // the first stays saved and the catch returns 1 with no reply.
                    var items = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(request.Data) ?? new List<WalletTransactionHistory>();
                    foreach (var item in items)
                    {
                        if(item.MemberRowGuid == Guid.Empty) item.MemberRowGuid = request.MemberRowGuid;
                        await WalletTransactionHistory.SaveAsync(item);
                    }
                    
                    
                    response = JsonConvert.SerializeObject(items);
                }
                catch
                {
                    return 1;
                }
                break;
            }
            case RequestTypes.WalletTransactionHistory.Get:
            {
                try
                {
                    var criteria = (WalletTransactionHistoryCriteria)request.Criteria! ;
                    var currentMemberRowGuid = request.MemberRowGuid;
                    // A criteria without a member id is narrowed to the requesting member; one
                    // that names another member is passed through unchanged. A null Criteria
                    // throws NullReferenceException on this line, which is caught silently, so the
                    // client receives "success".
                    criteria.MemberRowGuid = criteria.MemberRowGuid == Guid.Empty ? currentMemberRowGuid : criteria.MemberRowGuid; 
                    var items = await WalletTransactionHistory.GetAsync(criteria);
                    response = JsonConvert.SerializeObject(items);
                }
                catch
                {
            
                }
                break;
            }
            
            case RequestTypes.Wallet.Save:
            {
                try
                {
                    var item = JsonConvert.DeserializeObject<Wallet>(request.Data) ?? new Wallet();
                    await Wallet.SaveAsync(DbContext.DbContext.SqLiteAsyncConnection, item);
                    response = JsonConvert.SerializeObject(item);
                }
                catch
                {
                    // A wallet save failure, like the attendance and wallet history save failures,
                    // ends the request without a reply.
                    return 1;
                }
                break;
            }
            
        }
        // This common envelope is sent by every case that reaches the end. It carries a fresh
        // Identifier per reply, the request's RequestType echoed back, a fixed SERVER sender name
        // and the server's local time.
        var serverResponse = new ClientServerResponse()
        {
            Data = response,
            Identifier = Guid.NewGuid().ToString(),
            RequestType = request.RequestType,
            SenderName = "SERVER",
            TimeStamp = DateTime.Now
        };
        
        var message = JsonConvert.SerializeObject(serverResponse);
        await TcpSslServer.Send(sslStream, message);

        // A return of 0 means the envelope was written; a failure inside Send propagates instead
        // of reaching this line.
        return 0;
    }

}
