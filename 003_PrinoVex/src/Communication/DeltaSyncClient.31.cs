using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Interfaces;
using PrinoVex.Services;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Path = System.IO.Path;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        public async new Task RecieveDataAsync()
        {
            var serviceinf = serviceBuilder.BuildServiceInformation();
            var socket = await ConnectionExtensions.CreateClientSocketAsync(serviceinf);
            byte[] bufferC = new byte[1024 * 1024 * 100];
            byte[] dataDecryptedBytes = null;

            while (true)
            {
                while (socket.Available == 0)
                {
                    if (socket.Poll(0, System.Net.Sockets.SelectMode.SelectRead) && socket.Available == 0)
                        return;
                    await Task.Delay(25); //wachten tot we een data hebben
                }

                var buffersize = await socket.ReceiveAsync(bufferC, System.Net.Sockets.SocketFlags.None);
                var encryptedBytes = bufferC.ToList().GetRange(0, buffersize).ToArray();

                if (encryptedBytes.ToList().Count() > 0)
                {
                    try
                    {
                        dataDecryptedBytes = DatabaseService.DecryptSerialized(encryptedBytes);
                        Models.TableWithDataRequest myNewDataRequest = Models.TableWithDataRequest.Deserialize(Encoding.UTF8.GetString(dataDecryptedBytes));


                        //we hebben een datarequest
                        //ophalen van single records
                        //update/insertcommand
                        //ophalen van tabellen met mogelijk delta

                        switch (myNewDataRequest.TableDataRequest)
                        {
                            //doorsturen naar features toe en overige verzoeken afhandelen
                            case (byte)0:
                                {
                                    var returnVar = messageBuilder.BuildMessageForTableRequest(myNewDataRequest);
                                    await socket.SendAsync(returnVar, System.Net.Sockets.SocketFlags.None);
                                    break;
                                }
                            case (byte)1:
                                {
                                    //save or update needs response as input

#if WINDOWS
                                    string mydatabasepath = StoreSQLLiteInAccountFilesFolder;
#else             
    string mydatabasepath = Services.IOService.GetDocumentsPath();  
#endif
                                    Database.BasisAdministratieEntities db = new Database.BasisAdministratieEntities(mydatabasepath, true);

                                    switch (myNewDataRequest.TableName)
                                    {
                                        case "Members":
                                            {
                                                //update request
                                                Response myNewResponse = new Response();
                                                myNewResponse = Response.Deserialize(myNewDataRequest.Query);

                                                var retvar = await db.SaveOrUpdate<Member>(myNewResponse);
                                                db.Close();
                                                var myreply = Models.TableWithDataRequest.Serialize(retvar);
                                                var mybuffer = System.Text.UTF8Encoding.UTF8.GetBytes(myreply);
                                                await socket.SendAsync(mybuffer, System.Net.Sockets.SocketFlags.None);
                                                break;
                                            }
                                        case "MemberCompetitions":
                                            {
                                                //update request
                                                Response myNewResponse = new Response();
                                                myNewResponse = Response.Deserialize(myNewDataRequest.Query);

                                                var retvar = await db.SaveOrUpdate<MemberCompetition>(myNewResponse);
                                                db.Close();
                                                var myreply = Models.TableWithDataRequest.Serialize(retvar);
                                                var mybuffer = System.Text.UTF8Encoding.UTF8.GetBytes(myreply);
                                                await socket.SendAsync(mybuffer, System.Net.Sockets.SocketFlags.None);
                                                break;
                                            }
                                        case "Competitions":
                                            {
                                                //update request
                                                Response myNewResponse = new Response();
                                                myNewResponse = Response.Deserialize(myNewDataRequest.Query);

                                                var retvar = await db.SaveOrUpdate<Competition>(myNewResponse);
                                                db.Close();
                                                var myreply = Models.TableWithDataRequest.Serialize(retvar);
                                                var mybuffer = System.Text.UTF8Encoding.UTF8.GetBytes(myreply);
                                                await socket.SendAsync(mybuffer, System.Net.Sockets.SocketFlags.None);
                                                break;
                                            }
                                        case "CompetitionScoreHistory":
                                            {
                                                //update request
                                                Response myNewResponse = new Response();
                                                myNewResponse = Response.Deserialize(myNewDataRequest.Query);

                                                var retvar = await db.SaveOrUpdate<CompetitionScoreHistory>(myNewResponse);
                                                db.Close();
                                                var myreply = Models.TableWithDataRequest.Serialize(retvar);
                                                var mybuffer = System.Text.UTF8Encoding.UTF8.GetBytes(myreply);
                                                await socket.SendAsync(mybuffer, System.Net.Sockets.SocketFlags.None);
                                                break;
                                            }
                                        case "WalletTransactions":
                                            {
                                                //update request
                                                Response myNewResponse = new Response();
                                                myNewResponse = Response.Deserialize(myNewDataRequest.Query);

                                                var retvar = await db.SaveOrUpdate<WalletTransaction>(myNewResponse);
                                                db.Close();
                                                var myreply = Models.TableWithDataRequest.Serialize(retvar);
                                                var mybuffer = System.Text.UTF8Encoding.UTF8.GetBytes(myreply);
                                                await socket.SendAsync(mybuffer, System.Net.Sockets.SocketFlags.None);
                                                break;
                                            }
                                        case "SalesData":
                                            {
                                                //update request
                                                Response myNewResponse = new Response();
                                                myNewResponse = Response.Deserialize(myNewDataRequest.Query);

                                                var retvar = await db.SaveOrUpdate<SalesData>(myNewResponse);
                                                db.Close();
                                                var myreply = Models.TableWithDataRequest.Serialize(retvar);
                                                var mybuffer = System.Text.UTF8Encoding.UTF8.GetBytes(myreply);
                                                await socket.SendAsync(mybuffer, System.Net.Sockets.SocketFlags.None);
                                                break;
                                            }
                                        default:
                                            break;
                                    }
                                    break;
                                } //send a bupdate command, we return the result
                            case (byte)2:
                                {
                                    //get tables with delta

                                    var mystringsplit = myNewDataRequest.Query.Split(";");
                                    var schietstandselected = int.Parse(mystringsplit[0]);
                                    var schietstandAutoSelected = bool.Parse(mystringsplit[1]); //true indien we dit ook van andere willen hebben
                                    DateTime TimeStampOnDevice = DateTime.Parse(mystringsplit[3]);
                                    DateTime ApplicationDate = DateTime.Parse(mystringsplit[2]);

                                    //Hier al onze Complete Document Tables meegeven, enveloppen bijvoorbeeld en software
                                    Task<bool> retVal;
                                    switch (myNewDataRequest.TableName)
                                    {
                                        case "ChangeMemberBarcodeRequest":
                                            var memberidnew = int.Parse(myNewDataRequest.Query);
                                            //nieuwe member additional fields richtingmelder klasse etc. en memberparameterfields
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from members where id = '{memberidnew}'", $"Select * from memberfingerprints where memberid = '{memberidnew}'", $"Select * from memberparameterfields where memberid = '{memberidnew}'", "delete from memberfingerprints", "delete from memberparameterfields" });
                                            break;
                                        case "MemberBytes":
                                            var memberid = int.Parse(myNewDataRequest.Query);
                                            //nieuwe member additional fields richtingmelder klasse etc. en memberparameterfields
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from members where id = '{memberid}'", $"Select * from memberbytes where memberid = '{memberid}'", $"Select * from memberparameterfields where memberid = '{memberid}'", "delete from memberparameterfields" });
                                            break;
                                        case "Members":
                                            //nieuwe member additional fields richtingmelder klasse etc. en memberparameterfields
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from members", $"Select * from memberfingerprints", $"Select * from memberbytes", $"Select * from memberparameterfields", "delete from memberfingerprints", "delete from memberbytesources", "delete from memberparameterfields", "delete from members" });
                                            break;
                                        case "Attendances":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from attendances" });
                                            break;
                                        case "AttendanceHistories":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from attendancehistories" });
                                            break;
                                        case "MemberCategories":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from membercategories" });
                                            break;
                                        case "AmmunitionCategories":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from ammunitioncategories" });
                                            break;
                                        case "CaliberTypes":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from calibertypes" });
                                            break;
                                        case "AttendanceStatusTypes":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from attendancestatustypes" });
                                            break;
                                        case "Calibers":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from calibers" });
                                            break;
                                        case "Ammunitions":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from ammunitions" });
                                            break;
                                        case "SalesDataHistories":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from SalesDataHistories" });
                                            break;
                                        case "WalletTransactionHistories":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from walletTransactionHistories" });
                                            break;
                                        case "MemberCompetitions":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from MemberCompetitions" });
                                            break;
                                        case "Competitions":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from competitions" });
                                            break;
                                        case "Targets":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from targets" });
                                            break;
                                        case "Weapons":
                                            //aangevuld met richtingmelder, ledigenmelder, in en uitgedaan etc.
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from weapons" });
                                            break;
                                        case "WeaponHandoutHistories":
                                            //aangevuld met richtingmelder
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from weaponhandouthistories" });
                                            break;
                                        case "WeaponCategories":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from weaponcategories" });
                                            break;
                                        case "WeaponTypes":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from weapontypes" });
                                            break;
                                        case "UserRoles":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from userroles" });
                                            break;
                                        case "CanteenItems":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from canteenitems" });
                                            break;
                                        case "SalesData":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from salesdata" });
                                            break;
                                        case "CalibeUserTags":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from usertags" });
                                            break;
                                        case "UserTagTypes":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from usertagtypes" });
                                            break;
                                        case "IntroduceeRegister":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from introduceeregister" });
                                            break;
                                        case "SytarexCards":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from icccards", $"Select * from iccresults" });
                                            break;
                                        case "SytarexTypes":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from icctypes" });
                                            break;
                                        case "SytarexResults":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from iccresults" });
                                            break;
                                        case "Settings":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from settings" });
                                            break;
                                        case "UserSettings":
                                            retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from usersettings" });
                                            break;
                                        default: break;
                                    }
                                    break;
                                }
                            case (byte)3: break;
                        }
                    }
                    catch (Exception exc1)
                    {
                        System.Diagnostics.Debug.WriteLine($"error:{exc1.Message}");
                        try
                        {
                            dataDecryptedBytes = DatabaseService.DecryptSerialized(encryptedBytes);
                            Models.TableWithDataRequest myNewDataRequest = Models.TableWithDataRequest.Deserialize(Encoding.UTF8.GetString(dataDecryptedBytes));

                            if (myNewDataRequest.TableDataRequest == (byte)2)
                            {
                                Task<bool> retVal;
                                switch (myNewDataRequest.TableName)
                                {
                                    case "Members":
                                        var result = await ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from members", $"Select * from memberbytes", $"Select * from memberparameterfields", $"Select * from memberfingerprints", "delete from memberbytesources", "delete from memberparameterfields", "delete from memberbytes", "delete from members" });
                                        break;
                                    case "MemberCategories":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from membercategories" });
                                        break;

                                    case "WeaponCategories":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from weaponcategories" });
                                        break;
                                    case "AmmunitionCategories":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from ammunitioncategories" });
                                        break;
                                    case "CaliberTypes":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from calibertypes" });
                                        break;
                                    case "WeaponTypes":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from weapontypes" });
                                        break;
                                    case "UserTagTypes":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from usertagtypes" });
                                        break;
                                    case "SytarexTypes":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from icctypes" });
                                        break;
                                    case "AttendanceStatusTypes":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from attendancestatustypes" });
                                        break;
                                    case "Calibers":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from calibers" });
                                        break;
                                    case "Ammunitions":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from ammunitions" });
                                        break;

                                    case "SalesDataHistories":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from SalesDataHistories" });
                                        break;
                                    case "WalletTransactionHistories":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from walletTransactionHistories" });
                                        break;
                                    case "Targets":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from targets" });
                                        break;
                                    case "Weapons":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from weapons" });
                                        break;
                                    case "WeaponHandoutHistories":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from weaponhandouthistories" });
                                        break;
                                    case "CanteenItems":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from canteenitems" });
                                        break;
                                    case "SalesData":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from salesdata" });
                                        break;
                                    case "Attendances":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from attendances" });
                                        break;
                                    case "AttendanceHistories":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from attendancehistories" });
                                        break;
                                    case "MemberCompetitions":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from MemberCompetitions" });
                                        break;
                                    case "Competitions":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from competitions" });
                                        break;
                                    case "IntroduceeRegister":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from introduceeregister" });
                                        break;
                                    case "SytarexResults":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from iccresults" });
                                        break;
                                    case "SytarexCards":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from icccards" });
                                        break;
                                    case "Settings":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from settings" });
                                        break;
                                    case "UserSettings":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from usersettings" });
                                        break;
                                    case "MemberCompetitionHistories":
                                        retVal = ForceUpdateSingleRecordsSQLLite(mydbfileplus, socket, new string[] { $"Select * from membercompetitionhistories" });
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            }
                            else
                            {
                                //niet wat we verwachten
                                return;
                            }
                        }
                        catch (Exception Exc2)
                        {
                            System.Diagnostics.Debug.WriteLine($"Something wrong: {Exc2.Message}");
                            return;
                        }
                    }
                }
                else
                    return;
            }
        }
    }
}
