/*
 * Answers one delta-sync request from a client. The incoming text is a JSON envelope whose Request
 * field names the kind of data wanted and whose BaseData holds Base64-encoded UTF-8 JSON with the
 * request details, among them the Date used by the queries. The kind string picks one branch. Each
 * branch reads data through FileDataStore, copies or groups it as needed, and places it in a
 * ClientServerRequestResponse. Send then transmits that response, tagged with the same kind
 * string. A kind that matches no branch gets no reply, and exceptions are caught and passed to the
 * crash routines.
 */
using System.Net.Sockets;
using System.Text;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Database.Repository;
using PrinoVex.Library;
using Newtonsoft.Json;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// incomingData is decoded in two steps, the outer envelope and then its Base64 payload,
        /// before any store call. Every branch ends with exactly one Send, so each matched request
        /// produces one message.
        /// </summary>
        private async Task ProcessRequestDeltaSyncClientConnect(string incomingData)
        {
            try
            {
                // Invalid JSON here throws before any branch runs, so the general catch handles it
                // and nothing is sent.
                var response = JsonConvert.DeserializeObject<ClientServerRequest>(incomingData);

                string aangevraagdeSoort = response.Request;

                // BaseData goes from Base64 to bytes, then to a UTF-8 string, then through JSON
                // deserialization. Invalid Base64 raises a FormatException, which reaches the
                // general catch.
                RequestDeltaSyncClientConnect request = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(Encoding.UTF8.GetString(Convert.FromBase64String(response.BaseData)));

                string DeviceInfo = request.DeviceInfo;

                // Date is the value passed to every store query below that takes a date argument,
                // and the first argument of every response constructor in this method.
                string aangevraagdeDatum = request.Date;

                string aangevraagdeDatumKort = request.DateKort;

                string aangevraagdeDatumUtc = request.DateUtc;

                string aangevraagdeDatumKortUtc = request.DateKortUtc;

                // AggregateMemberChangeDate is a JSON string nested inside the payload, so it
                // needs its own parse. The parsed object is only echoed back at the
                // MemberWithPicture assignment in the members branch.
                var aangevraagdeDatumConverteer = JsonConvert.DeserializeObject<MemberChangedDateResponse>(request.AggregateMemberChangeDate);

                // Only some branches fill Uitvraag; the others repeat their kind as a literal in
                // both the response constructor and Send.
                var Uitvraag = "";

                // Branch selection uses exact, case-sensitive string equality, so the client must
                // send these labels character for character.
                if (aangevraagdeSoort == "gemuteerde leden")
                {
                    Uitvraag = "gemuteerde leden";
                    var resultAggregatedMemebers = await FileDataStore.GetMemberSyncDateAndDeletes(aangevraagdeDatum);



                    var MemberCategories = await FileDataStore.GetMemberCategories();

                    List<MemberChangedDateResponse> MemberChnagedDateResponses = new List<MemberChangedDateResponse>();

                    // The first pass builds only the change date, deletion flag and id of each
                    // member, without pictures.
                    if (resultAggregatedMemebers.Count > 0)
                    {
                        foreach (ShooterDataModel resultaggrmembers in resultAggregatedMemebers)
                        {

                            // A member counts as deleted when its MemberCategoryId matches no
                            // known category, or when DateOfDeath is set. For example, category 7
                            // against known categories {1, 2} gives IsDeleted true. The flag is
                            // written onto the shared ShooterDataModel object, so the second loop
                            // sees it too.
                            if (MemberCategories.Any(m => m.Id == resultaggrmembers.MemberCategoryId) == false ||
                                 resultaggrmembers.DateOfDeath is not null)
                            {
                                resultaggrmembers.IsDeleted = true;
                            }

                            // MemberDeleted is sent as an integer, 1 for deleted and 0 otherwise,
                            // not as a boolean.
                            var member = new MemberChangedDateResponse
                            {
                                MemberChangeDate = resultaggrmembers.MemberChangeDate,
                                MemberDeleted = resultaggrmembers.IsDeleted == false ? 0 : 1,
                                MemberId = resultaggrmembers.Id

                            };

                            MemberChnagedDateResponses.Add(member);
                        }
                    }

                    var originalMembers = await FileDataStore.GetMembersWithoutPicture();

                    var MemberChangedWithPictureOrDefaultImage = new MemberChangedDateResponse();
                    List<MemberChangedDateResponse> MemberChnagedDateResponseRespons = new List<MemberChangedDateResponse>();

                    string base64String, folderpath;
                    if (resultAggregatedMemebers != null)
                    {

                        // The second pass goes over the same members again and attaches each one's
                        // avatar image as Base64, with the same deletion flag the first pass set.
                        foreach (ShooterDataModel resultaggrmembers in resultAggregatedMemebers)
                        {
                            //get the file path
                            await Lib.GetFileLocations();

                            // The path is joined with a literal "/". When MemberAvatar is empty,
                            // the path names the folder itself, and File.Exists returns false for
                            // a directory, so the default image is used.
                            string tempfile = Lib.PicturesShootersPath + "/" + resultaggrmembers.MemberAvatar;

                            byte[] bytes;

                            if (File.Exists(tempfile))
                            {
                                bytes = await File.ReadAllBytesAsync(tempfile);
                            }
                            else
                            {
                                // Only the exact value "M" selects the male default. Any other
                                // Gender, including null or lowercase "m", gets the female image.
                                // If the default file is missing, ReadAllBytesAsync throws, the
                                // general catch runs, and no response is sent for this request.
                                if (resultaggrmembers.Gender == "M")
                                {
                                    folderpath = Path.Combine(Lib.SyncFolder, "DefaultImages", "default-avatar-man.png");
                                    bytes = await File.ReadAllBytesAsync(folderpath);
                                }
                                else
                                {
                                    folderpath = Path.Combine(Lib.SyncFolder, "DefaultImages", "default-avatar-woman.png");
                                    bytes = await File.ReadAllBytesAsync(folderpath);
                                }
                            }

                            // The whole file is encoded, which grows it by about a third. A
                            // 30,000-byte image becomes a 40,000-character string, repeated for
                            // every member in the result.
                            base64String = Convert.ToBase64String(bytes);

                            MemberChangedWithPictureOrDefaultImage = new MemberChangedDateResponse { MemberId = resultaggrmembers.Id, MemberChangeDate = resultaggrmembers.MemberChangeDate, MemberDeleted = resultaggrmembers.IsDeleted == false ? 0 : 1, MemberAvatar = base64String };

                            MemberChnagedDateResponseRespons.Add(MemberChangedWithPictureOrDefaultImage);
                        }
                    }

                    ClientServerRequestResponse MemberChangedResponse = new(aangevraagdeDatum, Uitvraag);

                    // The three payload fields hold, in order: the flags-only list, the client's
                    // own AggregateMemberChangeDate value, and the list with avatars.
                    MemberChangedResponse.Data = JsonConvert.SerializeObject(MemberChnagedDateResponses);
                    MemberChangedResponse.MemberWithPicture = JsonConvert.SerializeObject(aangevraagdeDatumConverteer);
                    MemberChangedResponse.MemberDefaultAvatar = JsonConvert.SerializeObject(MemberChnagedDateResponseRespons);

                    Send(JsonConvert.SerializeObject(MemberChangedResponse), Uitvraag);
                }
                else if (aangevraagdeSoort == "gemuteerde deelnemerspas")
                {
                    Uitvraag = "gemuteerde deelnemerspas";
                    var resultMemberPassCards = await FileDataStore.GetMemberChangeDateMemberPasses(aangevraagdeDatum);

                    MemberChangedDateResponse MemberPassPartToConvert = new();

                    if (resultMemberPassCards.Count > 0)
                    {
                        foreach (MemberPassesDto pass in resultMemberPassCards)
                        {
                            // One extra store call is made per pass to get the definition's price
                            // and end date. A null result would throw inside the initializer and
                            // end the whole request in the general catch.
                            var GetPassExpirationDate = await FileDataStore.GetPassDate(pass.PassDefinitionId);

                            // Settled is true only when Deposit equals Price exactly. A deposit of
                            // 50 against a price of 50 is settled; 49.99 is not.
                            ShooterPassData memberPass = new ShooterPassData()
                            {
                                ShooterID = pass.ShooterId,
                                MemberChangeDate = pass.MemberChangeDate,
                                IsDeleted = pass.IsDeleted,
                                Settled = pass.Deposit == GetPassExpirationDate.Price ? true : false,
                                MemberPassId = pass.PassDefinitionId,
                                PassExpirationDate = GetPassExpirationDate.DateTo,
                                ShopItemID = pass.ShopItemId,
                            };


                            // All passes collect into the MemberPasses list of a single
                            // MemberChangedDateResponse rather than one object per pass.
                            MemberPassPartToConvert.MemberPasses.Add(memberPass);
                        }
                    }

                    // The one object is wrapped in a list, so Data is always a JSON array with
                    // exactly one element. That holds even when no passes were found and
                    // MemberPasses is empty.
                    List<object> memberpasses = new List<object>();
                    memberpasses.Add(MemberPassPartToConvert);

                    ClientServerRequestResponse MemberPassCardResponse = new(aangevraagdeDatum, Uitvraag);

                    MemberPassCardResponse.Data = JsonConvert.SerializeObject(memberpasses);

                    Send(JsonConvert.SerializeObject(MemberPassCardResponse), Uitvraag);
                }
                else if (aangevraagdeSoort == "gemuteerde standaardwaarden")
                {
                    // The settings result is serialized as-is into Data, with no copying or
                    // filtering.
                    var resultWaarden = await FileDataStore.GetSettings(aangevraagdeDatum);

                    ClientServerRequestResponse MemberPassCardResponse = new(aangevraagdeDatum, "gemuteerde standaardwaarden");

                    MemberPassCardResponse.Data = JsonConvert.SerializeObject(resultWaarden);

                    Send(JsonConvert.SerializeObject(MemberPassCardResponse), "gemuteerde standaardwaarden");
                }
                else if (aangevraagdeSoort == "gemuteerde deelnemerslogs")
                {
                    // The user logs for the requested date go straight into Data.
                    var resultMemberLogs = await FileDataStore.GetMemberChangeDateUserLogs(aangevraagdeDatum);

                    ClientServerRequestResponse MemberLogResponse = new(aangevraagdeDatum, "gemuteerde deelnemerslogs");

                    MemberLogResponse.Data = JsonConvert.SerializeObject(resultMemberLogs);

                    Send(JsonConvert.SerializeObject(MemberLogResponse), "gemuteerde deelnemerslogs");

                }
                else if (aangevraagdeSoort == "gemuteerde deelnemerstags")
                {
                    // The tags follow the same pass-through pattern as the logs branch.
                    var resultMemberTags = await FileDataStore.GetMemberChangeDateUserTags(aangevraagdeDatum);

                    ClientServerRequestResponse MemberTagResponse = new(aangevraagdeDatum, "gemuteerde deelnemerstags");

                    MemberTagResponse.Data = JsonConvert.SerializeObject(resultMemberTags);

                    Send(JsonConvert.SerializeObject(MemberTagResponse), "gemuteerde deelnemerstags");

                }
                else if (aangevraagdeSoort == "gemuteerde wallet transactions")
                {
                    // The wallet transactions for the requested date are serialized unchanged.
                    var resultTransactions = await FileDataStore.GetMemberChangeDateWalletTransactions(aangevraagdeDatum);

                    ClientServerRequestResponse TransactionRequestResponse = new(aangevraagdeDatum, "gemuteerde wallet transactions");

                    TransactionRequestResponse.Data = JsonConvert.SerializeObject(resultTransactions);

                    Send(JsonConvert.SerializeObject(TransactionRequestResponse), "gemuteerde wallet transactions");
                }
                else if (aangevraagdeSoort == "gemuteerde salesdata")
                {
                    Uitvraag = "gemuteerde salesdata";
                    // The sales history for the requested date is serialized unchanged under the
                    // Uitvraag label.
                    var resultSales = await FileDataStore.GetMemberChangeDateSalesHistory(aangevraagdeDatum);

                    ClientServerRequestResponse SalesResponse = new(aangevraagdeDatum, Uitvraag);

                    SalesResponse.Data = JsonConvert.SerializeObject(resultSales);

                    Send(JsonConvert.SerializeObject(SalesResponse), Uitvraag);
                }
                else if (aangevraagdeSoort == "gemuteerde attendance history")
                {
                    Uitvraag = "gemuteerde attendance history";

                    // Only the history query takes the date. The attendance list comes from
                    // GetAttendances without it and is sent in full.
                    var result = await FileDataStore.GetMemberAttendanceHistory(aangevraagdeDatum);
                    var resultAttendances = await FileDataStore.GetAttendances();

                    ClientServerRequestResponse AttendancesResponse = new(aangevraagdeDatum, Uitvraag);
                    List<Attendance> attendances = new List<Attendance>();
                    foreach (var attendance in resultAttendances)
                    {
                        // Only these four properties are set on each copy. Any other Attendance
                        // property keeps its default value in the JSON.
                        Attendance attendance1 = new Attendance()
                        {
                            Id = attendance.Id,
                            Attendance_date = attendance.Attendance_date,
                            Start_time = attendance.Start_time,
                            NumberOfRegisteredShooters = attendance.NumberOfRegisteredShooters,
                        };

                        attendances.Add(attendance1);
                    }

                    List<AttendanceHistory> attendanceHistories = new List<AttendanceHistory>();

                    foreach (var attendancehistory in result)
                    {
                        // Each history row is copied property by property, so only the seven
                        // listed fields carry values.
                        AttendanceHistory attendance = new AttendanceHistory()
                        {
                            AttendanceId = attendancehistory.AttendanceId,
                            ShooterId = attendancehistory.ShooterId,
                            StatusID = attendancehistory.StatusID,
                            changed_date = attendancehistory.changed_date,
                            Id = attendancehistory.Id,
                            isDeleted = attendancehistory.isDeleted,
                            RegistrationType = attendancehistory.RegistrationType,
                        };

                        attendanceHistories.Add(attendance);
                    }

                    // Data carries the history rows and BasicData the attendance records they
                    // refer to through AttendanceId.
                    AttendancesResponse.Data = JsonConvert.SerializeObject(attendanceHistories);
                    AttendancesResponse.BasicData = JsonConvert.SerializeObject(attendances);

                    Send(JsonConvert.SerializeObject(AttendancesResponse), Uitvraag);
                }
                else if (aangevraagdeSoort == "gemuteerde nvt data")
                {
                    //tbv nvt registraties
                    Uitvraag = "gemuteerde nvt data";

                    // This branch passes no date to either query, so the client receives the full
                    // registration and pass-extension sets each time.
                    var IntroductieRegistraties = await FileDataStore.GetIntroduceeRegistrations();



                    List<Introducee> RegistratieOutput = new List<Introducee>();
                    foreach (var reg in IntroductieRegistraties)
                    {
                        // Only contact fields and Id are copied for each registration.
                        Introducee Output = new Introducee()
                        {
                            Email = reg.Email,
                            Id = reg.Id,
                            Name = reg.Name,
                            TelephoneNumber = reg.TelephoneNumber
                        };

                        RegistratieOutput.Add(Output);
                    }

                    var Pasverlengingen = await FileDataStore.GetUserPassExtensions();

                    ClientServerRequestResponse IntroductieResponse = new(aangevraagdeDatum, Uitvraag);

                    IntroductieResponse.Data = JsonConvert.SerializeObject(RegistratieOutput);
                    // BasicData carries the pass extensions exactly as the store returned them.
                    IntroductieResponse.BasicData = JsonConvert.SerializeObject(Pasverlengingen);

                    Send(JsonConvert.SerializeObject(IntroductieResponse), Uitvraag);
                }
                else if (aangevraagdeSoort == "gemuteerde wapenfonds data")
                {
                    Uitvraag = "gemuteerde wapenfonds data";

                    // Each category of data is fetched and then passed to its matching Join call.
                    // The joined results are what get sent, except Ammunition, which is sent as
                    // fetched.
                    var CaliberTypes = await FileDataStore.GetCalibers();
                    var ModelCaliber = await FileDataStore.JoinCalibers(CaliberTypes);

                    var CaliberCategories = await FileDataStore.GetCaliberCategories();
                    var JoinCaliber = await FileDataStore.JoinCaliberCategories(CaliberCategories);

                    var Ammunition = await FileDataStore.GetAmmunitions();
                    var WeaponCategories = await FileDataStore.GetWeaponCategories();
                    var JoinWeaponCategories = await FileDataStore.JoinWeaponCategores(WeaponCategories);

                    var WeaponTypeCategories = await FileDataStore.GetWeaponTypeCategories();
                    var ModelWeaponTypeCategories = await FileDataStore.JoinWeaponTypeCategory(WeaponTypeCategories);

                    var Fonds = await FileDataStore.GetWeapons(); //fonds
                    var ModelWeapons = await FileDataStore.JoinForWeapons(Fonds);

                    var WeaponHandoutHistory = await FileDataStore.GetWeaponHandouts();
                    var ModelWeaponHandout = await FileDataStore.JoinWeaponHandouts();

                    // The list has no field names, so position is the contract. In order it holds
                    // calibers, caliber categories, ammunition, weapon categories, weapon type
                    // categories, weapons and handouts. Inserting or reordering an entry shifts
                    // every later index the client reads.
                    List<object> data = new List<object>()
                    {
                        ModelCaliber, JoinCaliber, Ammunition, JoinWeaponCategories, ModelWeaponTypeCategories, ModelWeapons, ModelWeaponHandout
                    };

                    ClientServerRequestResponse WapenfondsResponse = new(aangevraagdeDatum, Uitvraag);

                    WapenfondsResponse.Data = JsonConvert.SerializeObject(data);

                    Send(JsonConvert.SerializeObject(WapenfondsResponse), Uitvraag);

                }
                else if (aangevraagdeSoort == "terminal_sytarex_reads")
                {
                // Like the wapenfonds branch, these three sets are fetched without the date and
                // sent as a positional array: cards, results, then types.
                var resultSytarexCards = await FileDataStore.GetSytarexCards();
                var resultSytarexResults = await FileDataStore.GetSytarexResults();
                var resultTypes = await FileDataStore.GetSytarexTypes();

                List<object> data = new List<object>
                        {
                            resultSytarexCards, resultSytarexResults, resultTypes
                        };

                    ClientServerRequestResponse SytarexCardsResponse = new(aangevraagdeDatum, "terminal_sytarex_reads");

                SytarexCardsResponse.Data = JsonConvert.SerializeObject(data);

                Send(JsonConvert.SerializeObject(SytarexCardsResponse), "terminal_sytarex_reads");
            }
                else if (aangevraagdeSoort == "gemuteerde canteen data")
                {
                    Uitvraag = "gemuteerde canteen data";

                    // The canteen items for the requested date are serialized unchanged.
                    var resultCanteenItems = await FileDataStore.GetMemberChangeDateCanteenItems(aangevraagdeDatum);

                    ClientServerRequestResponse CanteenItemsResponse = new(aangevraagdeDatum, Uitvraag);

                    CanteenItemsResponse.Data = JsonConvert.SerializeObject(resultCanteenItems);

                    Send(JsonConvert.SerializeObject(CanteenItemsResponse), Uitvraag);
                }
                else if (aangevraagdeSoort == RequestData.RequestTypeDeltaSyncClientConnect)
                {
                    // The user settings for the requested date are sent under the constant as the
                    // reply kind.
                    var resultSettings = await FileDataStore.GetMemberChangeDateUserSettings(aangevraagdeDatum);

                    ClientServerRequestResponse SettingsResponse = new(aangevraagdeDatum, RequestData.RequestTypeDeltaSyncClientConnect);

                    SettingsResponse.Data = JsonConvert.SerializeObject(resultSettings);

                    Send(JsonConvert.SerializeObject(SettingsResponse), RequestData.RequestTypeDeltaSyncClientConnect);
                }
           }
            catch (SocketException socketException)
            {
                await ex.LogCrash(socketException, "DeltaSyncserver ProcessRequestDeltaSyncClientConnect");
            }
            catch (Exception ex1)
            {
                await ex.HandleCrash(ex1, "DeltaSyncserver ProcessRequestDeltaSyncClientConnect");
            }
        }
    }
}
