/*
 * Answers requests from a sync client, choosing what to do by comparing a request type string
 * against a fixed set of names. Every branch decodes the UTF-8 bytes as JSON into a request model,
 * checks the caller, reads data from the database layer, wraps the JSON result in a
 * ClientServerRequestResponse and sends it under the message type "Response_" plus the request
 * type. "Connect" checks a six-digit pin that this server generates and keeps, and on success
 * records the client's admin, data source, version and creation time in instance state. Every
 * other branch checks a user id and pin against the master pin configuration and returns early
 * with an error reply if the check fails. A type string that matches no branch sends nothing and
 * raises no error.
 */
using Makaretu.Dns;
using PrinoVex.Communication.Models;
using PrinoVex.Configurations;
using PrinoVex.Database;
using PrinoVex.Database.Public;
using PrinoVex.Database.Public.Models;
using PrinoVex.Enums;
using PrinoVex.Message;
using PrinoVex.Models;
using PrinoVex.Message.InterfaceMessages;
using PrinoVex.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PrinoVex.Files;
using PrinoVex.Database.Models;
using Windows.Devices.Display.Core;
using System.Drawing.Printing;
using PrinoVex.Enums.CommunicationEnums;
using System.Reflection.Metadata;


namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// Runs one incoming request and replies with one Send. The reply always echoes the request
        /// type in Request, carries JSON in Data and puts a message in Error only when the pin
        /// check fails. All branches follow the same order: decode the bytes, deserialize, check
        /// the pin, query, serialize, send. Because the type comparisons are exact, ordinal and
        /// case-sensitive, a client must send each name with exactly the spelling used here.
        /// </summary>
        private async Task ProcessRequestData(string type, byte[] data)
        {
            // Any exception from decoding, deserializing, the pin check, a database call or Send
            // lands in the catch at the bottom. It is logged there and then thrown again, so a
            // failed request produces no reply from this method.
            try
            {
                // Connect is the handshake. It hands out server details to any caller, but session
                // settings only to a caller who presents the current dynamic pin.
                if (type == "Connect")
                {
                    // The payload is taken as UTF-8 text. Any bytes that are not valid UTF-8 are
                    // decoded as replacement characters rather than raising an error, and the JSON
                    // parse that follows then sees that text.
                    var jsonString = Encoding.UTF8.GetString(data);
                    // NullValueHandling.Ignore means JSON properties that are explicitly null are
                    // skipped, so the model's properties keep their default values instead of
                    // being set to null. The same settings object is built the same way in every
                    // branch.
                    RequestDeltaSyncClientConnect requestDeltaClientConnect = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This server-side timestamp is sent back as CreateTimestamp in both the
                    // authenticated and the unauthenticated reply.
                    var timestampServer = this.GetUnixFileTime();
                    // The data source name, logo path, application name and hardware service all
                    // come from the ComServer singleton. They go into the reply whether or not the
                    // pin matches.
                    var nameDatasource = Communication.ComServer.GetInstanse().GetDataSource();
                    var logoUrl = Communication.ComServer.GetInstanse().GetReportLogoPath();
                    var applicationName = Communication.ComServer.GetInstanse().GetApplicationName();
                    var hardwareService = Communication.ComServer.GetInstanse().GetDynamicQrcodeHardwareService();

                    // Both settings objects are loaded before the pin is compared, so a failed
                    // attempt still costs these two database reads. They are attached to the reply
                    // only on success.
                    var userSettings = await DatabaseStatic.GetInstance().GetUserSettings();
                    var settings = await DatabaseStatic.GetInstance().GetSystemSettings();

                    // The pin is created lazily on the first Connect and then reused. Every later
                    // Connect compares against the same value for as long as the field stays
                    // non-null.
                    if (this._dynmaicPincode == null)
                    {
                        // RandomNumberGenerator.GetInt32 draws from a cryptographically secure
                        // source, and its upper bound is exclusive. The result therefore lies
                        // between 100000 and 999998, which always gives six digits with no leading
                        // zero, for example "482913".
                        this._dynmaicPincode = System.Security.Cryptography.RandomNumberGenerator.GetInt32(100000, 999999).ToString();
                    }

                    // These fields are filled in before the pin is known. A rejected client still
                    // learns the encryption requirement, the hardware service, the data source
                    // name, the application name and the logo location.
                    var connectInfo = new ResponseDeltaSyncClientConnect()
                    {
                        CreateTimestamp = timestampServer,
                        EncryptionRequired = Configuration.GetInstance().GetCommunicationConfiguration().EncryptionRequired,
                        HardwareService = hardwareService,
                        DataSource = nameDatasource,
                        ApplicationName = applicationName,
                        LogoUrl = logoUrl
                    };

                    // This is an ordinal string comparison, and by this point _dynmaicPincode has
                    // been set. A request whose Pincode is null or missing therefore compares
                    // unequal and takes the unauthenticated path. For example, a stored pin
                    // "482913" matches only the exact text "482913"; "482913 " with a trailing
                    // space fails.
                    if (requestDeltaClientConnect.RequestData.Pincode == this._dynmaicPincode)
                    {

                        // On success the reply carries the pin itself along with both settings
                        // objects, so the client receives the same value it just presented.
                        connectInfo.Authenticated = true;
                        connectInfo.PinCode = this._dynmaicPincode;
                        connectInfo.Settings = settings;
                        connectInfo.UserSettings = userSettings;

                        // The admin, data source, version and creation time are stored on the
                        // instance. Each successful Connect overwrites the values from the
                        // previous client, so only the most recent authenticated client is
                        // reflected here.
                        this.CurrentAdmin = requestDeltaClientConnect.RequestData.Admin;

                        // Both data source names are written at Information level, the server's
                        // own name first and then the client's, so a mismatch between the two can
                        // be seen in the log.
                        AppLogger.GetInstance().Log(LoggingLevels.Information, "Hoofd database naam:  " + nameDatasource);
                        AppLogger.GetInstance().Log(LoggingLevels.Information, "client database naam: " + requestDeltaClientConnect.RequestData.Datasource); ;

                        // These three fields are copied exactly as the client sent them, with no
                        // validation. If the JSON omitted any of them, they take whatever default
                        // the request model gives them.
                        this.CurrentClientDataSource = requestDeltaClientConnect.RequestData.Datasource;
                        this.CurrentClientSoftwareVersion = requestDeltaClientConnect.RequestData.Version;
                        this.CurrentClientCreateDate = requestDeltaClientConnect.RequestData.CreateTime;
                    }
                    else
                    {
                        // A failed pin leaves all instance state untouched. Authentication failure
                        // is reported only through this flag, not through the Error field, which
                        // stays empty below.
                        connectInfo.Authenticated = false;
                    }

                    // Error is empty on both Connect paths. A client has to read Authenticated
                    // inside the serialized Data to learn whether the handshake succeeded.
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(connectInfo),
                        Error = "",
                    };

                    // The response object is serialized a second time, so Data travels as a JSON
                    // string nested inside the outer JSON. This reply goes out as
                    // "Response_Connect".
                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetMembers")
                {
                    // GetMembers returns a list of member records, each paired with the date it
                    // last changed.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetMembers requestDeltaGetMembers = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetMembers>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // CheckPinCollection returns a tuple: Item1 says whether the user id and pin
                    // are accepted, and Item2 holds the message used as the error text when they
                    // are not. This call is the only check every non-Connect branch makes. It does
                    // not look at the dynamic pin set by Connect.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaGetMembers.RequestData.UserId, requestDeltaGetMembers.RequestData.Pincode);

                    // When the check fails, the reply has an empty Data and the checker's message
                    // in Error. The return then ends the method at once, so no database query runs
                    // for a rejected request.
                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

  
                    List<PrinoVex.Database.Models.ShooterDataModel> members;

                    // The IsValid flag picks the query. When it is true, the list comes from
                    // GetInvalidMembers; when it is false, GetAllMembers is used.
                    if (requestDeltaGetMembers.RequestData.IsValid)
                    {
                        members = await DatabaseStatic.GetInstance().GetInvalidMembers();
                    }
                    else
                    {
                        members = await DatabaseStatic.GetInstance().GetAllMembers();
                    }

                    // The result is built as a separate list of wrapper objects, so each member
                    // and its date are serialized together as one entry.
                    List<MemberChangedDateResponse> membersUpdate = new List<MemberChangedDateResponse>();

                    foreach (var member in members)
                    {
                        // This is one awaited query per member, run one after another. A list of
                        // 200 members means 200 extra database round trips before the reply is
                        // sent.
                        var changeddate = await DatabaseStatic.GetInstance().GetShooterMachingsDate(member.Id);

                        membersUpdate.Add(new Models.MemberChangedDateResponse
                        {
                            Member = member,
                            ChangedDate = changeddate ?? DateTime.UtcNow
                        });
                    }

                    // The whole list of wrappers is serialized into Data. An empty member list
                    // produces the JSON text "[]", not an error.
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(membersUpdate),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetProfilePicture")
                {
                    // GetProfilePicture returns only the image bytes and their checksum for one
                    // member, looked up by MemberId.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetMemberProfilePicture requestDeltaSyncGetMemberProfilePicture = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetMemberProfilePicture>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the same pin check as the other data branches, using the user id and
                    // pin carried in this request's RequestData.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetMemberProfilePicture.RequestData.UserId, requestDeltaSyncGetMemberProfilePicture.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // The response object is created before the lookup, so the reply has the same
                    // shape whether or not an image exists.
                    ByteArrayResponse byteArrayResponse = new ByteArrayResponse();

                    // This is the same profile lookup used by GetMemberProfile, but here only
                    // ImageData is read from the result.
                    var memberProfile = await DatabaseStatic.GetInstance().GetMemberProfileById(requestDeltaSyncGetMemberProfilePicture.RequestData.MemberId);

                    // Two cases lead to the empty reply: the member is not found, or the member
                    // has no stored image. The client cannot tell these two cases apart from the
                    // reply.
                    if (memberProfile != null && memberProfile.ImageData != null)
                    {
                        byteArrayResponse.ImageData = memberProfile.ImageData;
                        // The MD5 checksum is computed over the exact bytes that are sent. A
                        // client can compare it with the checksum of a cached copy to decide
                        // whether the image needs replacing.
                        byteArrayResponse.ImageMd5 = ChecksumUtils.CalculateMD5ByteArray(memberProfile.ImageData);
                    }
                    else
                    {
                        // The collection expression [] gives a zero-length array rather than null.
                        // The client therefore always receives an array, together with an empty
                        // checksum string.
                        byteArrayResponse.ImageData = [];
                        byteArrayResponse.ImageMd5 = "";
                    }

                    // Newtonsoft serializes a byte array as a Base64 string, so the image travels
                    // as text inside the nested Data JSON.
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(byteArrayResponse),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetMemberProfile")
                {
                    // GetMemberProfile returns the full profile record for one member, with the
                    // image bytes and their MD5 checksum added.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetMemberProfile request = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetMemberProfile>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // The pin check comes before the profile lookup, so a rejected caller gets
                    // only the error message and no personal data.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(request.RequestData.UserId, request.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // MemberId comes straight from the request. An id that matches no profile
                    // gives null, which is handled by skipping the copy below.
                    var memberProfile = await DatabaseStatic.GetInstance().GetMemberProfileById(request.RequestData.MemberId);

                    // The DTO is created up front. If no profile is found it is still serialized
                    // and sent with all its properties at their defaults, and Error stays empty.
                    MemberProfileWithImageMdDto memberProfileWithImageMd = new MemberProfileWithImageMdDto();
                    if (memberProfile != null)
                    {
                        // The fields are copied one by one onto the DTO. A field added to the
                        // profile model will not reach the client unless a matching line is added
                        // here.
                        memberProfileWithImageMd.Id = memberProfile.Id;
                        memberProfileWithImageMd.MemberShipId = memberProfile.MemberShipId;
                        memberProfileWithImageMd.FirstName = memberProfile.FirstName;
                        memberProfileWithImageMd.Prefix = memberProfile.Prefix;
                        memberProfileWithImageMd.LastName = memberProfile.LastName;
                        memberProfileWithImageMd.Birthday = memberProfile.Birthday;
                        memberProfileWithImageMd.SexType = memberProfile.SexType;
                        memberProfileWithImageMd.SocialSafetyNumber = memberProfile.SocialSafetyNumber;

                        // The audit fields and RowVersion are passed through unchanged, so the
                        // client receives the server's own change markers for this record.
                        memberProfileWithImageMd.CreateUserId = memberProfile.CreateUserId;
                        memberProfileWithImageMd.CreateTimestamp = memberProfile.CreateTimestamp;
                        memberProfileWithImageMd.UpdateUserId = memberProfile.UpdateUserId;
                        memberProfileWithImageMd.UpdateTimestamp = memberProfile.UpdateTimestamp;

                        memberProfileWithImageMd.IsDeleted = memberProfile.IsDeleted;
                        memberProfileWithImageMd.RowVersion = memberProfile.RowVersion;

                        // The same image rule applies as in GetProfilePicture: a missing image
                        // becomes a zero-length array with an empty checksum, never null.
                        if (memberProfile.ImageData != null)
                        {
                            memberProfileWithImageMd.ImageData = memberProfile.ImageData;
                            memberProfileWithImageMd.ImageMd5 = ChecksumUtils.CalculateMD5ByteArray(memberProfile.ImageData);
                        }
                        else
                        {
                            memberProfileWithImageMd.ImageData = [];
                            memberProfileWithImageMd.ImageMd5 = "";
                        }
                    }


                    // The DTO, image included, is serialized into Data. An unknown member still
                    // produces a reply with an empty Error.
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(memberProfileWithImageMd),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);

                }
                else if (type == "GetWeapons")
                {
                    // GetWeapons returns the full weapon list. The request model here is stored in
                    // a variable named for members, but it is only used for the pin check.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetWeapons requestDeltaGetMembers = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetWeapons>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // The user id and pin are read from RequestData. If RequestData itself is
                    // absent from the JSON, this line throws and the catch block logs and
                    // rethrows.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaGetMembers.RequestData.UserId, requestDeltaGetMembers.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // Unlike the other branches, this one reads through the weaponsCRUDCommand
                    // field instead of DatabaseStatic, passing null as its only argument.
                    var weapons = await weaponsCRUDCommand.GetAllWeapons(null);

                    // The weapon collection is serialized in whatever order GetAllWeapons returns
                    // it. There is no filtering or paging, so the entire set goes out in a single
                    // message.
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(weapons),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetWeaponsHandout")
                {
                    // GetWeaponsHandout returns the complete handout history. Its type string is
                    // singular, while the request class name is plural.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetWeaponsHandouts requestDeltaGetMembers = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetWeaponsHandouts>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This branch uses the same pin check and the same early error reply as every
                    // other data branch.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaGetMembers.RequestData.UserId, requestDeltaGetMembers.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // The entire history table is read in one call with no date range. The reply
                    // therefore grows with every handout ever recorded.
                    var weaponsHandout = await DatabaseStatic.GetInstance().GetAllWeaponsHandoutHistory();

                    // The history is serialized into Data as loaded and sent as
                    // "Response_GetWeaponsHandout".
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(weaponsHandout),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetSettings")
                {
                    // GetSettings returns the system settings on their own. Connect returns the
                    // same object only when its pin matches.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetSettings requestDeltaGetSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetSettings>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // Here the caller is checked by user id and master pin, not by the dynamic pin
                    // from Connect.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaGetSettings.RequestData.UserId, requestDeltaGetSettings.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // This is the same call Connect makes. Both branches therefore report whatever
                    // the settings are at the moment of each request.
                    var settings = await DatabaseStatic.GetInstance().GetSystemSettings();

                    // The settings object is serialized into Data exactly as loaded.
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(settings),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetUserSettings")
                {
                    // GetUserSettings returns the user settings on their own, the second of the
                    // two objects Connect attaches on success.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetUserSettings requestDeltaGetUserSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetUserSettings>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // A failed check sends the checker's message and stops before the settings are
                    // read.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaGetUserSettings.RequestData.UserId, requestDeltaGetUserSettings.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // This is the same call Connect makes, so the client can refresh user settings
                    // without going through the handshake again.
                    var userSettings = await DatabaseStatic.GetInstance().GetUserSettings();

                    // The user settings are serialized into Data and sent as
                    // "Response_GetUserSettings".
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(userSettings),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetUserTagTypes")
                {
                    // GetUserTagTypes returns the list of tag types, as opposed to the tags
                    // themselves handled in the next branch.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetUserTagTypes requestDeltaSyncGetUserTagTypes = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetUserTagTypes>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check, applied before any tag data is read.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetUserTagTypes.RequestData.UserId, requestDeltaSyncGetUserTagTypes.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // The whole tag type list is read at once, with no filter taken from the
                    // request.
                    var userTags = await DatabaseStatic.GetInstance().GetAllUserTagTypes();

                    // The list is serialized into Data. An empty list goes out as "[]" with an
                    // empty Error.
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(userTags),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetUserTags")
                {
                    // GetUserTags returns the user tags. The variable holding them shares its name
                    // with the previous branch's, which compiles because each else-if block is its
                    // own scope.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetUserTags requestDeltaSyncGetUserTags = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetUserTags>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // Only the user id and pin from RequestData are used. Any other fields in this
                    // request model are ignored here.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetUserTags.RequestData.UserId, requestDeltaSyncGetUserTags.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // The tags come from GetUserTags, unlike the type list above, which comes from
                    // GetAllUserTagTypes.
                    var userTags = await DatabaseStatic.GetInstance().GetUserTags();

                    // The tags are serialized into Data and sent as "Response_GetUserTags".
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(userTags),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetAmmoCategories")
                {
                    // GetAmmoCategories uses a short type name, but its request model and query
                    // use the full word ammunition.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetAmmunitionCategories requestDeltaSyncGetAmmunitionCategories = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetAmmunitionCategories>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check; a failure sends the checker's message and
                    // stops.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetAmmunitionCategories.RequestData.UserId, requestDeltaSyncGetAmmunitionCategories.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // The full ammunition category list is read with no parameters.
                    var data_categories = await DatabaseStatic.GetInstance().GetAmmunitionCategories();

                    // The category list is serialized into Data as loaded.
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_categories),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetCalibers")
                {
                    // GetCalibers and the next branch, GetCaliberTypes, are separate lists, each
                    // with its own request model.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetCalibers requestDeltaSyncGetCalibers = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetCalibers>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // The same check applies here; only the user id and pin from RequestData
                    // matter.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetCalibers.RequestData.UserId, requestDeltaSyncGetCalibers.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // The full caliber list is read with no filter.
                    var data_calibers = await DatabaseStatic.GetInstance().GetCalibers();

                    // The caliber list is serialized into Data and sent as "Response_GetCalibers".
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_calibers),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetCaliberTypes")
                {
                    // GetCaliberTypes reuses the variable name data_calibers in its own block
                    // scope, but it holds caliber types.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetCaliberTypes requestDeltaSyncGetCaliberTypes = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetCaliberTypes>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetCaliberTypes.RequestData.UserId, requestDeltaSyncGetCaliberTypes.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // The values come from GetCaliberTypes, not GetCalibers, despite the shared
                    // variable name.
                    var data_calibers = await DatabaseStatic.GetInstance().GetCaliberTypes();

                    // The caliber types are serialized into Data and sent as
                    // "Response_GetCaliberTypes".
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_calibers),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetAmmunition")
                {
                    // GetAmmunition returns the ammunition records themselves, separate from the
                    // category list above.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetAmmunition requestDeltaSyncGetAmmunition = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetAmmunition>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check, with an early error reply on failure.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetAmmunition.RequestData.UserId, requestDeltaSyncGetAmmunition.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // The whole ammunition list is read in one call.
                    var data_ammunition = await DatabaseStatic.GetInstance().GetAmmunition();

                    // The list is serialized into Data as loaded.
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_ammunition),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetWeaponCategory")
                {
                    // GetWeaponCategory, in the singular, reads the same data as the
                    // GetWeaponCategories branch further down.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetWeaponCategory requestDeltaSyncGetWeaponCategory = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetWeaponCategory>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetWeaponCategory.RequestData.UserId, requestDeltaSyncGetWeaponCategory.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // This is the same query as the GetWeaponCategories branch. The two replies
                    // differ only in the request name they echo and the message type they are sent
                    // under.
                    var data_weaponCategory = await DatabaseStatic.GetInstance().GetAllWeaponTypeCategories();

                    // The weapon type categories are serialized into Data and sent as
                    // "Response_GetWeaponCategory".
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_weaponCategory),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetWeaponTypes")
                {
                    // GetWeaponTypes returns the weapon types, as distinct from the weapon type
                    // categories.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetWeaponTypes requestDeltaSyncGetWeaponTypes = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetWeaponTypes>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetWeaponTypes.RequestData.UserId, requestDeltaSyncGetWeaponTypes.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // The whole weapon type list is read with no filter.
                    var data_weaponType = await DatabaseStatic.GetInstance().GetAllWeaponTypes();

                    // The list is serialized into Data as loaded.
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_weaponType),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetCategories")
                {
                    // GetCategories is handled with the member category request model and query.
                    // The type name itself does not say which kind of category is meant.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetMemberCategories request = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetMemberCategories>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check, reading from the local named request.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(request.RequestData.UserId, request.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // All member categories are read at once.
                    var data_memberCategory = await DatabaseStatic.GetInstance().GetAllMemberCategories();

                    // The member categories are serialized into Data and sent as
                    // "Response_GetCategories".
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_memberCategory),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetMembershipStatusTypes")
                {
                    // GetMembershipStatusTypes is answered with the list returned by
                    // GetAllMemberTypes.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetMembershipStatusTypes requestDeltaSyncGetMembershipStatusTypes = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetMembershipStatusTypes>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetMembershipStatusTypes.RequestData.UserId, requestDeltaSyncGetMembershipStatusTypes.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // The name of the database call differs from the request name. Anyone
                    // searching by request name will not find a GetMembershipStatusTypes query.
                    var data_memberTypes = await DatabaseStatic.GetInstance().GetAllMemberTypes();

                    // The list is serialized into Data as loaded.
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_memberTypes),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetSytarexCards")
                {
                    // GetSytarexCards returns all Sytarex card records.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetSytarexCards request = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetSytarexCards>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check, reading from the local named request.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(request.RequestData.UserId, request.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // All Sytarex cards are read in one call with no filter.
                    var data_sytarexCards = await DatabaseStatic.GetInstance().GetAllSytarexCards();

                    // The card list is serialized into Data and sent as
                    // "Response_GetSytarexCards".
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_sytarexCards),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetSytarexTypes")
                {
                    // GetSytarexTypes returns the type list that goes with the Sytarex cards
                    // above.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetSytarexTypes request = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetSytarexTypes>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(request.RequestData.UserId, request.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // All Sytarex types are read at once.
                    var data_sytarexTypes = await DatabaseStatic.GetInstance().GetAllSytarexTypes();

                    // The list is serialized into Data as loaded.
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_sytarexTypes),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetTargets")
                {
                    // GetTargets returns all target records.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetTargets requestDeltaSyncGetTargets = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetTargets>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetTargets.RequestData.UserId, requestDeltaSyncGetTargets.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // The full target list is read with no parameters.
                    var data_targets = await DatabaseStatic.GetInstance().GetAllTargets();

                    // The list is serialized into Data and sent as "Response_GetTargets".
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_targets),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetSytarexResults")
                {
                    // GetSytarexResults returns every stored Sytarex result in a single reply.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetSytarexResults requestDeltaSyncGetSytarexResults = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetSytarexResults>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetSytarexResults.RequestData.UserId, requestDeltaSyncGetSytarexResults.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // All results are read with no range or paging. The size of the reply
                    // therefore grows with the number of stored results.
                    var data_sytarex_results = await DatabaseStatic.GetInstance().GetAllSytarexResults();



                    // The results are serialized into Data as loaded.
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_sytarex_results),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetSalesDabaHistory")
                {
                    // The request type is matched as the exact text "GetSalesDabaHistory", so a
                    // client has to send that spelling. The request model and the query use the
                    // word Data instead.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetSalesDataHistory requestDeltaSyncGetSalesDataHistory = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetSalesDataHistory>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetSalesDataHistory.RequestData.UserId, requestDeltaSyncGetSalesDataHistory.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // The whole sales history is read in one call.
                    var data_salesHistory = await DatabaseStatic.GetInstance().GetAllSalesDataHistory();

                    // The history is serialized into Data and sent as
                    // "Response_GetSalesDabaHistory", which repeats the same spelling.
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_salesHistory),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetUserRoles")
                {
                    // GetUserRoles returns all user roles.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetUserRoles requestDeltaSyncGetUserRolestId = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetUserRoles>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check; only the user id and pin are read from the
                    // request.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetUserRolestId.RequestData.UserId, requestDeltaSyncGetUserRolestId.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // All user roles are read at once.
                    var data_userRoles = await DatabaseStatic.GetInstance().GetAllUserRoles();

                    // The role list is serialized into Data as loaded.
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_userRoles),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetAttendance")
                {
                    // GetAttendance returns the attendance records. The type list and the history
                    // come from the next two branches.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetAttendances requestDeltaSyncGetAttendances = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetAttendances>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetAttendances.RequestData.UserId, requestDeltaSyncGetAttendances.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // All attendance records are read with no filter.
                    var data_attendance = await DatabaseStatic.GetInstance().GetAllAttendance();

                    // The list is serialized into Data and sent as "Response_GetAttendance".
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_attendance),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetAttendanceType")
                {
                    // GetAttendanceType is answered from the attendance status type query.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetAttendanceStatusTypes requestDeltaSyncGetAttendanceStatusTypes = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetAttendanceStatusTypes>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetAttendanceStatusTypes.RequestData.UserId, requestDeltaSyncGetAttendanceStatusTypes.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // All attendance status types are read at once.
                    var data_attendanceType = await DatabaseStatic.GetInstance().GetAllAttendanceStatusTypes();

                    // The list is serialized into Data as loaded.
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_attendanceType),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetAttendanceHistory")
                {
                    // GetAttendanceHistory returns the full attendance history.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetAttendanceHistories requestDeltaSyncGetAttendanceHistories = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetAttendanceHistories>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetAttendanceHistories.RequestData.UserId, requestDeltaSyncGetAttendanceHistories.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // The entire history is read with no date range.
                    var data_attendanceHistory = await DatabaseStatic.GetInstance().GetAllAttendanceHistory();

                    // The history is serialized into Data and sent as
                    // "Response_GetAttendanceHistory".
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_attendanceHistory),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetWalletTransactionHistory")
                {
                    // GetWalletTransactionHistory returns every wallet transaction in one reply.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetWalletTransactionHistory requestDeltaSyncGetWalletTransactionHistory = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetWalletTransactionHistory>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check, so this transaction data is only sent to a
                    // user id and pin the master configuration accepts.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetWalletTransactionHistory.RequestData.UserId, requestDeltaSyncGetWalletTransactionHistory.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // All wallet transactions are read with no range or paging.
                    var data_walletTransactionHistory = await DatabaseStatic.GetInstance().GetAllWalletTransactionHistory();

                    // The transactions are serialized into Data as loaded.
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_walletTransactionHistory),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetIntroduceeRegister")
                {
                    // GetIntroduceeRegister returns the full introducee register.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetIntroduceeRegisters requestDeltaSyncGetIntroduceeRegisters = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetIntroduceeRegisters>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetIntroduceeRegisters.RequestData.UserId, requestDeltaSyncGetIntroduceeRegisters.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // All register entries are read at once.
                    var data_introduceeRegisters = await DatabaseStatic.GetInstance().GetAllIntroduceeRegisters();

                    // The register is serialized into Data and sent as
                    // "Response_GetIntroduceeRegister".
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_introduceeRegisters),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetWeaponCategories")
                {
                    // GetWeaponCategories, in the plural, returns the same data as the singular
                    // GetWeaponCategory branch above.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetWeaponCategories requestDeltaSyncGetWeaponCategories = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetWeaponCategories>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetWeaponCategories.RequestData.UserId, requestDeltaSyncGetWeaponCategories.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // This is the same GetAllWeaponTypeCategories call as in the singular branch,
                    // so both request names yield identical Data.
                    var data_weaponCategories = await DatabaseStatic.GetInstance().GetAllWeaponTypeCategories();

                    // The categories are serialized into Data and sent as
                    // "Response_GetWeaponCategories".
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_weaponCategories),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetCanteenItems")
                {
                    // GetCanteenItems returns all canteen items.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetCanteenItems requestDeltaSyncGetCanteenItems = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetCanteenItems>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(requestDeltaSyncGetCanteenItems.RequestData.UserId, requestDeltaSyncGetCanteenItems.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    // The full canteen item list is read with no filter.
                    var data_canteenItems = await DatabaseStatic.GetInstance().GetAllCanteenItems();

                    // The list is serialized into Data as loaded.
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(data_canteenItems),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }
                else if (type == "GetIsMailNewsSave")
                {
                    // GetIsMailNewsSave returns a single boolean instead of a list.
                    var jsonString = Encoding.UTF8.GetString(data);
                    RequestDeltaSyncGetIsMailNewsSave request = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncGetIsMailNewsSave>(jsonString, new Newtonsoft.Json.JsonSerializerSettings
                    { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });

                    // This is the standard pin check, reading from the local named request.
                    var pincodeResult = Configuration.GetInstance().GetMasterPinCodeConfiguration().CheckPinCollection(request.RequestData.UserId, request.RequestData.Pincode);

                    if (!pincodeResult.Item1)
                    {
                        var errorResponse = new ClientServerRequestResponse()
                        {
                            Request = type,
                            Data = "",
                            Error = pincodeResult.Item2,
                        };

                        this.Send(JsonConvert.SerializeObject(errorResponse), "Response_" + type);
                        return;
                    }

                    var settings = await DatabaseStatic.GetInstance().GetSystemSettings();
                    // The flag is read from the ComServer singleton, not from the database, so its
                    // value is whatever that instance holds at the moment of the call.
                    bool isSave = Communication.ComServer.GetInstanse().GetIsMailNewsSave();

                    // Newtonsoft serializes a bool as the bare JSON literal true or false. Data
                    // therefore holds the text "true" or "false".
                    var serverRequestResponse = new ClientServerRequestResponse()
                    {
                        Request = type,
                        Data = JsonConvert.SerializeObject(isSave),
                        Error = "",
                    };

                    this.Send(JsonConvert.SerializeObject(serverRequestResponse), "Response_" + type);
                }

            }
            catch (Exception ex)
            {
                // The exception is logged at Error level before being thrown again, so every
                // failure is recorded here even if the caller handles it. The request type is not
                // part of this log entry.
                AppLogger.GetInstance().LogException(LoggingLevels.Error, ex);
                // Throwing again passes the failure to whatever awaits this task. No reply has
                // been sent for this request at that point unless the exception came from inside
                // Send itself.
                throw ex;
            }
        }
    }
}
