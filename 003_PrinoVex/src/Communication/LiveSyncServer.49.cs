using PrinoVex.Communication.Models;
using PrinoVex.Database.Constants;
using PrinoVex.Database.Models;
using PrinoVex.Database.Repositories;
using PrinoVex.Encryption;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Storage;
using NewRelic.MAUIPlugin;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static PrinoVex.Database.Constants.SupportedNetEvents;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Command = PrinoVex.Communication.Models.Command;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        private Task masterTask;
        private Task pollTask;

        private async void handleMaster()
        {
            MainThread.BeginInvokeOnMainThread(() => { NewRelic.MAUIPlugin.NewRelic.ShowToast("Live Sync started"); });
            ClientServerRequest lastRequest = null;
#if DEBUG
            string baseUrl = "https://livesync.example/SyncMasterRequest";
#else
            string baseUrl = "https://livesync.example/SyncMasterRequest";
            baseUrl = await App.Engine.Database.Setting.Value(SettingsTypes.SyncAddress);
#endif

            long lastCommandId = EnvironmentHelper.Application.Setting.LastCommandId;

            using (HttpClientHandler httpClientHandler = new HttpClientHandler())
            {
                httpClientHandler.Proxy = null;
                Log.WriteToDebug(Log.CurrentMethod(), $"Live sync server get lastcommand: {lastCommandId}");
                using (HttpClient httpClient = new HttpClient(httpClientHandler))
                {
                    httpClient.DefaultRequestHeaders.ConnectionClose = false;
                    httpClient.Timeout = new TimeSpan(0, 2, 0);

                    string encryptedRequest = EncyptionHelper.Encrypt(Guid.NewGuid().ToString());
                    WriteAccessToLog(encryptedRequest);

                    var requestContent = "requestString=" + Uri.EscapeDataString(encryptedRequest);

                    var content = new StringContent(requestContent, Encoding.UTF8, "application/x-www-form-urlencoded");

                    HttpResponseMessage responseMessage = null;
                    try
                    {
                        responseMessage = await httpClient.PostAsync(baseUrl, content);
                    }
                    catch (Exception ex)
                    {
                        if (ex.Message == "An error occurred while sending the request.")
                        {
                        }
                        else
                        {
                            Log.WriteToDebug(Log.CurrentMethod(), ex.Message);
                        }
                        return;
                    }

                    Log.WriteToDebug(Log.CurrentMethod(), $"Live sync server get lastcommand: {lastCommandId} done");

                    if (responseMessage.StatusCode != HttpStatusCode.OK)
                    {
                        await DisplayMessageHelper.updateStatusMessage($"Ongeldig verzoek naar server ({responseMessage.StatusCode})");
                        return;
                    }

                    var responseString = await responseMessage.Content.ReadAsStringAsync();

                    Attempt(responseString);

                    var response = JsonConvert.DeserializeObject<ClientServerResponse>(responseString);

                    responseMessage?.Dispose();

                    if (response.Code == ClientServerResponseType.Unknown)
                    {
                        await DisplayMessageHelper.updateStatusMessage($"Ongeldige data ontvangen van server ({response.Code})");
                        return;
                    }

                    switch (response.Code)
                    {
                        case ClientServerResponseType.Connected:
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                NewRelic.MAUIPlugin.NewRelic.ShowToast("Live Sync geslaagd");
                            });
                            break;

                        case ClientServerResponseType.SendCommands:

                            Log.WriteToDebug(Log.CurrentMethod(), $"Live sync server updating commands: {lastCommandId}");
                            await App.Engine.Database.Command.Withdrawn(response.Commands.Max(x => x.Id));
                            break;

                        default:
                            break;
                    }





                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        NewRelic.MAUIPlugin.NewRelic.ShowToast("Updating data");
                    });

                    foreach (ClientServerResponse.Command command in response.Commands)
                    {
                        switch (command.Site)
                        {
                            // Settings
                            #region Settings
                            case Sites.Canteen:
                            case Sites.GunCage:
                            case Sites.Tournament:
                                EnvironmentHelper.Application.Setting.IsCanteen = App.Engine.IsCanteen;
                                EnvironmentHelper.Application.Setting.IsGunCage = App.Engine.IsGunCage;
                                EnvironmentHelper.Application.Setting.IsTournament = App.Engine.IsTournament;
                                continue;
                            #endregion
                            // End of day
                            #region End of day
                            case Sites.EndDayProcess:
                                var setting = await App.Engine.Database.Setting.Find(SettingsTypes.IsEndDaySyncing);
                                setting.Value = bool.FalseString;
                                await App.Engine.Database.Setting.Save(setting);

                                await App.Engine.Database.EndOfDay(App.Engine.IsGunCage, App.Engine.IsCanteen, DateTime.Now);

                                NewRelic.MAUIPlugin.NewRelic.ShowToast("Ending Sync");
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    NewRelic.MAUIPlugin.NewRelic.ShowToast("Ending Sync");
                                });
                                continue;
                            #endregion End of day

                            // Create shooter
                            #region Create Shooter

                            case Sites.CreateShooter:
                                var searchRequestLiveSyncClientConnect = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(command.JsonModel);
                                var oldShooter = await App.Engine.Database.ShooterData.Find(searchRequestLiveSyncClientConnect.Shooter.ExternalNumber);
                                var newShooter = await App.Engine.Database.ShooterData.Find(searchRequestLiveSyncClientConnect.Shooter.Id);

                                if (oldShooter == null && newShooter == null)
                                {
                                    newShooter = await App.Engine.Database.ShooterData.Save(searchRequestLiveSyncClientConnect.Shooter);

                                    NewRelic.MAUIPlugin.NewRelic.ShowToast("Create shooter");

                                    // Send message to display
                                    await MessageDisplayHelper.SendAttendanceScanned(newShooter);
                                }
                                continue;
                            #endregion

                            // Attendance
                            #region Attendance
                            case Sites.Attendance:
                                #region Attendance Add
                                if (command.Type == CommandTypes.Add)
                                {
                                    RequestLiveSyncClientConnect requestLiveSyncClientConnect = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(command.JsonModel);
                                    ShooterDataModel shooter = await App.Engine.Database.ShooterData.Find(requestLiveSyncClientConnect.Shooter.ExternalNumber);
                                    DateTime datetimeNow = DateTime.Now;

                                    if (shooter == null)
                                    {
                                        continue;
                                    }

                                    bool isFresh = DateTime.Compare(requestLiveSyncClientConnect.Attendance.CreatedAt.Date, DateTime.Now.Date) == 0;

                                    if (!isFresh)
                                    {
                                        NewRelic.MAUIPlugin.NewRelic.ShowToast("Aangemeld is niet actief");
                                        continue;
                                    }

                                    Attendance attendance = await App.Engine.Database.Attendance.Find(requestLiveSyncClientConnect.Attendance.ExternalId);

                                    if (attendance == null)
                                    {
                                        attendance = await App.Engine.Database.Attendance.Save(requestLiveSyncClientConnect.Attendance);
                                        NewRelic.MAUIPlugin.NewRelic.ShowToast("Attendance added");
                                    }

                                    if (!attendance.IsDiscord)
                                    {
                                        attendance.Description = $"{EnvironmentHelper.Application.CaliberType.Name} {shooter.MemberExternalNumber} {shooter.Name} {datetimeNow.ToShortTimeString()}";
                                        _ = App.Engine.Database.Attendance.Save(attendance).ContinueWith(async (task) =>
                                        {
                                            await App.Engine.Discord.SendShootingDayMessage(attendance);
                                        });
                                    }

                                    // Send message to display
                                    if (shooter is not null)
                                    {
                                        await App.Engine.Display.AttendanceScanned(shooter);
                                    }
                                    break;
                                }

                                #endregion

                                #region Attendance Remove
                                if (command.Type == CommandTypes.Remove)
                                {
                                    RequestLiveSyncClientConnect requestLiveSyncClientConnect = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(command.JsonModel);

                                    Attendance attendance = await App.Engine.Database.Attendance.Find(requestLiveSyncClientConnect.Attendance.Id);

                                    if (attendance != null)
                                    {
                                        await App.Engine.Database.Attendance.Delete(attendance);

                                        NewRelic.MAUIPlugin.NewRelic.ShowToast("Attendance removed");
                                    }
                                    break;
                                }
                                #endregion

                                #region Attendance Edit
                                if (command.Type == CommandTypes.Edit)
                                {
                                    RequestLiveSyncClientConnect requestLiveSyncClientConnect = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(command.JsonModel);

                                    Attendance attendance = await App.Engine.Database.Attendance.Find(requestLiveSyncClientConnect.Attendance.Id);
                                    attendance ??= await App.Engine.Database.Attendance.Save(requestLiveSyncClientConnect.Attendance);

                                    NewRelic.MAUIPlugin.NewRelic.ShowToast("Attendance removed");
                                    break;
                                }
                                #endregion
                                continue;
                            #endregion

                            // Delete Shooter
                            #region Delete Shooter
                            case Sites.DeleteShooter:
                                if (command.Type == CommandTypes.Remove && command.JsonModel != null)
                                {
                                    Attendance attendance = JsonConvert.DeserializeObject<Attendance>(command.JsonModel);

                                    attendance = await App.Engine.Database.Attendance.Find(attendance.ExternalId);

                                    if (attendance != null) await App.Engine.Database.Attendance.Delete(attendance);
                                }

                                ShooterDataModel model = await App.Engine.Database.ShooterData.Find(command.ModelId);

                                if (model is not null)
                                {
                                    await App.Engine.Database.ShooterData.Delete(model);
                                    await App.Engine.Database.WalletTransactionHistory.Delete(model.Wallet);

                                    Commands.Add(Command.Core.Sites.ShooterData, CommandTypes.Queued, model, true);
                                }
                                NewRelic.MAUIPlugin.NewRelic.ShowToast("Shooter deleted");
                                continue;
                            #endregion

                            #region Weapon
                            case Sites.Weapon:
                                if (command.JsonModel == null)
                                {
                                    continue;
                                }
                                Weapon incomingWeapon = JsonConvert.DeserializeObject<Weapon>(command.JsonModel);
                                Weapon current = await App.Engine.Database.Weapon.Find(incomingWeapon.Id);
                                switch (command.Type)
                                {
                                    case Command.Core.CommandTypes.Add:
                                    case Command.Core.CommandTypes.Edit:
                                        WeaponCategory c = await App.Engine.Database.WeaponCategories.Find(incomingWeapon.WeaponCategory.ExternalNumber);
                                        Caliber l = await App.Engine.Database.Caliber.Find(incomingWeapon.Caliber.ExternalNumber);

                                        var sw = await App.Engine.Database.Weapon.Save(new Weapon(incomingWeapon, incomingWeapon.User)
                                        {
                                            WeaponCategory = c,
                                            Caliber = l
                                        });
                                        MessageHelper.ShareObject("Weapon", sw);
                                        MessageHelper.ShareMessage(Language.FindString("WeaponRegisteredSyncedWithOtherPoint"));
                                        break;
                                    case Command.Core.CommandTypes.Remove:
                                        if (current == null)
                                        {
                                            await RepositoryHelper.WeaponRepositoryHelper.PostWeapon(incomingWeapon);

                                            MessageHelper.ShareMessage(Language.FindString("WeaponRegisteredSyncedWithOtherPoint"));
                                            continue;
                                        }
                                        if (current.IsRegistered)
                                        {
                                            DisplayMessageHelper.AddMessage(Language.FindString("InformationNotEditable"));
                                            continue;
                                        }

                                        await App.Engine.Database.Weapon.Delete(current);

                                        MessageHelper.ShareObject("Weapon", current, true);
                                        break;
                                }
                                continue;
                            #endregion

                            #region AmmunitionCategory
                            case Sites.AmmunitionCategoryCategory:
                                if (command.JsonModel == null)
                                {
                                    continue;
                                }
                                AmmunitionCategories incomingAmmunitionCategory = JsonConvert.DeserializeObject<AmmunitionCategories>(command.JsonModel);
                                AmmunitionCategories currentCategory = await App.Engine.Database.AmmunitionCategory.Find(incomingAmmunitionCategory.Id);

                                switch (command.Type)
                                {
                                    case Command.Core.CommandTypes.Add:
                                    case Command.Core.CommandTypes.Edit:
                                        if (currentCategory != null && incomingAmmunitionCategory.ExternalNumber != currentCategory.ExternalNumber)
                                        {
                                            UserRoles urc = await App.Engine.Database.UserRoles.Find(currentCategory.CategoryRole.ExternalNumber);
                                            AmmunitionCategories ac = await App.Engine.Database.AmmunitionCategory.Save(new AmmunitionCategories(incomingAmmunitionCategory)
                                            {
                                                CategoryRole = urc,
                                                User = incomingAmmunitionCategory.User,
                                            });
                                            MessageHelper.ShareObject("AmmunitionCategories", ac);
                                            MessageHelper.ShareMessage(Language.FindString("SaveAmmunitionCategory"));
                                            continue;
                                        }

                                        UserRoles userRoles = await App.Engine.Database.UserRoles.Find(incomingAmmunitionCategory.CategoryRole.ExternalNumber);

                                        AmmunitionCategories createAmmunitionCategory = await App.Engine.Database.AmmunitionCategory.Save(new AmmunitionCategories(incomingAmmunitionCategory)
                                        {
                                            CategoryRole = userRoles,
                                            User = incomingAmmunitionCategory.User,
                                        });
                                        MessageHelper.ShareObject("AmmunitionCategories", createAmmunitionCategory);
                                        MessageHelper.ShareMessage(Language.FindString("SaveAmmunitionCategory"));
                                        break;
                                    case Command.Core.CommandTypes.Remove:
                                        if (currentCategory is not null)
                                        {
                                            await App.Engine.Database.AmmunitionCategory.Delete(currentCategory);

                                            MessageHelper.ShareObject("AmmunitionCategories", currentCategory, true);
                                        }
                                        break;
                                }
                                continue;
                            #endregion

                            #region Ammunition
                            case Sites.Ammunition:
                                if (command.JsonModel == null)
                                {
                                    continue;
                                }
                                Ammunition incomingAmmunition = JsonConvert.DeserializeObject<Ammunition>(command.JsonModel);
                                Ammunition currentAmmunition = await App.Engine.Database.Ammunition.Find(incomingAmmunition.Id);

                                switch (command.Type)
                                {
                                    case Command.Core.CommandTypes.Add:
                                    case Command.Core.CommandTypes.Edit:
                                        AmmunitionCategories ammunitionCategories = await App.Engine.Database.AmmunitionCategory.Find(incomingAmmunition.CategoryId);

                                        Ammunition ratifyTarget = await App.Engine.Database.Ammunition.Save(new Ammunition(incomingAmmunition)
                                        {
                                            Category = ammunitionCategories
                                        });
                                        MessageHelper.ShareObject("Ammunition", ratifyTarget);
                                        MessageHelper.ShareMessage(Language.FindString("AmmunitionRegisteredSyncedWithOtherPoint"));
                                        break;
                                    case Command.Core.CommandTypes.Remove:
                                        if (currentAmmunition is not null)
                                        {
                                            await App.Engine.Database.Ammunition.Delete(currentAmmunition);

                                            MessageHelper.ShareObject("Ammunition", currentAmmunition, true);
                                            MessageHelper.ShareMessage(Language.FindString("AmmunitionRegisteredSyncedWithOtherPoint"));
                                        }
                                        break;
                                }
                                continue;
                            #endregion

                            #region Target
                            case Sites.Target:
                                if (command.JsonModel == null)
                                {
                                    continue;
                                }
                                Target incomingTarget = JsonConvert.DeserializeObject<Target>(command.JsonModel);
                                Target currentTarget = await App.Engine.Database.Target.Find(incomingTarget.Id);

                                switch (command.Type)
                                {
                                    case Command.Core.CommandTypes.Add:
                                    case Command.Core.CommandTypes.Edit:
                                        Target ratifyTaget = await App.Engine.Database.Target.Save(new Target(incomingTarget));
                                        MessageHelper.ShareObject("Target", ratifyTaget);
                                        break;
                                    case Command.Core.CommandTypes.Remove:
                                        if (currentTarget is not null)
                                        {
                                            await App.Engine.Database.Target.Delete(currentTarget);

                                            MessageHelper.ShareObject("Target", currentTarget, true);
                                        }
                                        break;
                                }

                                continue;
                            #endregion

                            #region Wallet Transaction
                            case Sites.WalletTransactionHistory:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        DateTime dt = new DateTime();
                                        WalletTransactionHistory walletTransactionHistory = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(command.JsonModel).Where(x => x.CreatedAt != dt).FirstOrDefault();
                                        if (walletTransactionHistory is not null)
                                        {
                                            if (walletTransactionHistory.SalesDataHistory_ExternalId.Equals(Guid.Empty) && walletTransactionHistory.WalletTransactionType is not (WalletTransactionTypes.Order or WalletTransactionTypes.OrderCancelled))
                                            {
                                                break;
                                            }

                                            if (!walletTransactionHistory.SalesDataHistory_ExternalId.Equals(Guid.Empty))
                                            {
                                                var sales = await App.Engine.Database.SalesDataHistory.Find(walletTransactionHistory.SalesDataHistory_ExternalId);
                                                if (sales is null && walletTransactionHistory.WalletTransactionType is (WalletTransactionTypes.Order or WalletTransactionTypes.OrderCancelled))
                                                {
                                                    break;
                                                }
                                            }

                                            foreach (WalletTransactionHistory item in JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(command.JsonModel))
                                            {
                                                EncryptionHelper.DecryptString(item.SalesDataHistory_ExternalId.ToString(), out Guid decryptedExternalId);
                                                item.SalesDataHistory_ExternalId = decryptedExternalId;

                                                WalletTransactionHistory dbItem = await App.Engine.Database.WalletTransactionHistory.Find(item.ExternalNumber);
                                                if (dbItem is not null && item.CreatedAt > dbItem.CreatedAt)
                                                {
                                                    await App.Engine.Database.WalletTransactionHistory.Delete(dbItem);
                                                    await App.Engine.Database.WalletTransactionHistory.Save(item);

                                                    await MessageDisplayHelper.SendBalanceConfirm(item.Wallet, EnvironmentHelper.Application.User);
                                                }
                                                else
                                                {
                                                    await App.Engine.Database.WalletTransactionHistory.Save(item);

                                                    await MessageDisplayHelper.SendBalanceConfirm(item.Wallet, EnvironmentHelper.Application.User);
                                                }

                                                if (item.WalletTransactionType is (WalletTransactionTypes.Order or WalletTransactionTypes.OrderCancelled))
                                                {
                                                    var sales = await App.Engine.Database.SalesDataHistory.Find(item.SalesDataHistory_ExternalId);

                                                    if (sales is not null) {
                                                        sales.Wallet = item.Wallet;
                                                        var s = await App.Engine.Database.SalesDataHistory.Save(sales);
                                                     }
                                                  }
                                            }
                                            SalesDataHistory salesDataHistory = await App.Engine.Database.SalesDataHistory.Find(walletTransactionHistory.SalesDataHistory_ExternalId);
                                            if (salesDataHistory is not null)
                                            {
                                                await App.Engine.Database.SalesDataHistory.Save(salesDataHistory);
                                            }
                                        }

                                        if (walletTransactionHistory != null) break;
                                        else goto case CommandTypes.Remove;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            walletTransactionHistory = JsonConvert.DeserializeObject<WalletTransactionHistory>(command.JsonModel);
                                            var wallet = await App.Engine.Database.Wallet.Find(walletTransactionHistory.Wallet.ExternalNumber);
                                            if (wallet is not null)
                                            {
                                                await App.Engine.Database.Wallet.Delete(wallet);

                                                await MessageDisplayHelper.SendBalanceConfirm(wallet, EnvironmentHelper.Application.User);
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion

                            #region SalesDataHistory
                            case Sites.SalesDataHistory:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        SalesDataHistory salesDataHistory = JsonConvert.DeserializeObject<SalesDataHistory>(command.JsonModel);
                                        if (salesDataHistory is not null)
                                        {
                                            EncryptionHelper.DecryptString(salesDataHistory.Wallet.ExternalNumber.ToString(), out Guid decryptedWalletId);
                                            salesDataHistory.Wallet.ExternalNumber = decryptedWalletId;

                                            foreach (var item in salesDataHistory.SalesLines)
                                            {
                                                item.IsSales = true;
                                                EncryptionHelper.DecryptString(item.Item_ExternalId.ToString(), out Guid decryptedItemonLineId);
                                                item.Item_ExternalId = decryptedItemonLineId;
                                                await App.Engine.Database.SalesDataLine.Save(item);
                                            }

                                            var result = await App.Engine.Database.SalesDataHistory.Save(salesDataHistory);
                                            if (SalesDataHistory.IsSame(salesDataHistory, result))
                                            {
                                                break;
                                            }
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            salesDataHistory = JsonConvert.DeserializeObject<SalesDataHistory>(command.JsonModel);
                                            if (salesDataHistory is not null)
                                            {
                                                await App.Engine.Database.SalesDataHistory.Delete(salesDataHistory);
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion

                            #region AttendanceHistory
                            case Sites.AttendanceHistory:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        AttendanceHistory newItem = JsonConvert.DeserializeObject<AttendanceHistory>(command.JsonModel);
                                        if (newItem is not null)
                                        {
                                            var oldAtt = await App.Engine.Database.AttendanceHistory.Find(newItem.Id);
                                            if (oldAtt is not null)
                                            {
                                                if (oldAtt.Id != oldAtt.ExternalNumber)
                                                {
                                                    await App.Engine.Database.AttendanceHistory.Delete(oldAtt);
                                                    await App.Engine.Database.AttendanceHistory.Save(newItem);
                                                }
                                                else if (oldAtt.ModifiedAt < newItem.ModifiedAt)
                                                {
                                                    oldAtt.DateOut = newItem.DateOut;
                                                    oldAtt.DateIn = newItem.DateIn;
                                                    oldAtt.Description = newItem.Description;
                                                    oldAtt.AttendanceStatusType_ExternalId = newItem.AttendanceStatusType_ExternalId;
                                                    oldAtt.HraBooking = newItem.HraBooking;

                                                    await App.Engine.Database.AttendanceHistory.Save(oldAtt);
                                                }
                                            }
                                            else
                                            {
                                                newItem.Id = 0;
                                                await App.Engine.Database.AttendanceHistory.Save(newItem);
                                            }
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            newItem = JsonConvert.DeserializeObject<AttendanceHistory>(command.JsonModel);
                                            if (newItem is not null)
                                            {
                                                var oldAtt = await App.Engine.Database.AttendanceHistory.Find(newItem.Id);
                                                if (oldAtt is not null)
                                                {
                                                    await App.Engine.Database.AttendanceHistory.Delete(oldAtt);
                                                }
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion

                            #region CaliberTypes
                            case Sites.CaliberTypes:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        CaliberTypes newItem = JsonConvert.DeserializeObject<CaliberTypes>(command.JsonModel);
                                        if (newItem is not null)
                                        {
                                            await App.Engine.Database.CaliberType.Save(new CaliberTypes(newItem));
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            newItem = JsonConvert.DeserializeObject<CaliberTypes>(command.JsonModel);
                                            if (newItem is not null)
                                            {
                                                CaliberTypes oldItem = await App.Engine.Database.CaliberType.Find(newItem.ExternalNumber);
                                                if (oldItem is not null)
                                                {
                                                    await App.Engine.Database.CaliberType.Delete(oldItem);
                                                }
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion

                            #region WeaponTypes
                            case Sites.WeaponTypes:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        WeaponTypes newItem = JsonConvert.DeserializeObject<WeaponTypes>(command.JsonModel);
                                        if (newItem is not null)
                                        {
                                            await App.Engine.Database.WeaponType.Save(new WeaponTypes(newItem));
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            newItem = JsonConvert.DeserializeObject<WeaponTypes>(command.JsonModel);
                                            if (newItem is not null)
                                            {
                                                WeaponTypes oldItem = await App.Engine.Database.WeaponType.Find(newItem.ExternalNumber);
                                                if (oldItem is not null)
                                                {
                                                    await App.Engine.Database.WeaponType.Delete(oldItem);
                                                }
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion

                            #region AttendanceStatusType
                            case Sites.AttendanceStatusType:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        AttendanceStatusType newItem = JsonConvert.DeserializeObject<AttendanceStatusType>(command.JsonModel);
                                        if (newItem is not null)
                                        {
                                            await App.Engine.Database.AttendanceStatusType.Save(new AttendanceStatusType(newItem));
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            newItem = JsonConvert.DeserializeObject<AttendanceStatusType>(command.JsonModel);
                                            if (newItem is not null)
                                            {
                                                AttendanceStatusType oldItem = await App.Engine.Database.AttendanceStatusType.Find(newItem.ExternalNumber);
                                                if (oldItem is not null)
                                                {
                                                    await App.Engine.Database.AttendanceStatusType.Delete(oldItem);
                                                }
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion

                            #region MemberCategories
                            case Sites.MemberCategories:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        MemberCategories newItem = JsonConvert.DeserializeObject<MemberCategories>(command.JsonModel);
                                        if (newItem is not null)
                                        {
                                            await App.Engine.Database.MemberCategories.Save(new MemberCategories(newItem));
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            newItem = JsonConvert.DeserializeObject<MemberCategories>(command.JsonModel);
                                            if (newItem is not null)
                                            {
                                                MemberCategories oldItem = await App.Engine.Database.MemberCategories.Find(newItem.ExternalNumber);
                                                if (oldItem is not null)
                                                {
                                                    await App.Engine.Database.MemberCategories.Delete(oldItem);
                                                }
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion

                            #region UserRoles
                            case Sites.UserRoles:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        UserRoles newItem = JsonConvert.DeserializeObject<UserRoles>(command.JsonModel);
                                        if (newItem is not null)
                                        {
                                            await App.Engine.Database.UserRoles.Save(new UserRoles(newItem));
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            newItem = JsonConvert.DeserializeObject<UserRoles>(command.JsonModel);
                                            if (newItem is not null)
                                            {
                                                UserRoles oldItem = await App.Engine.Database.UserRoles.Find(newItem.ExternalNumber);
                                                if (oldItem is not null)
                                                {
                                                    await App.Engine.Database.UserRoles.Delete(oldItem);
                                                }
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion

                            #region WeaponCategory
                            case Sites.WeaponCategory:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        WeaponCategory newItem = JsonConvert.DeserializeObject<WeaponCategory>(command.JsonModel);
                                        if (newItem is not null)
                                        {
                                            await App.Engine.Database.WeaponCategories.Save(new WeaponCategory(newItem));
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            newItem = JsonConvert.DeserializeObject<WeaponCategory>(command.JsonModel);
                                            if (newItem is not null)
                                            {
                                                WeaponCategory oldItem = await App.Engine.Database.WeaponCategories.Find(newItem.ExternalNumber);
                                                if (oldItem is not null)
                                                {
                                                    await App.Engine.Database.WeaponCategories.Delete(oldItem);
                                                }
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion

                            #region Caliber
                            case Sites.Caliber:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        Caliber newItem = JsonConvert.DeserializeObject<Caliber>(command.JsonModel);
                                        var existingWeaponCategory = await App.Engine.Database.WeaponCategories.Find(newItem.WeaponCategory.Id);
                                        if (newItem is not null)
                                        {
                                            await App.Engine.Database.Caliber.Save(new Caliber(newItem) { WeaponCategory = existingWeaponCategory ?? newItem.WeaponCategory });
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            newItem = JsonConvert.DeserializeObject<Caliber>(command.JsonModel);
                                            if (newItem is not null)
                                            {
                                                Caliber oldItem = await App.Engine.Database.Caliber.Find(newItem.ExternalNumber);
                                                if (oldItem is not null)
                                                {
                                                    await App.Engine.Database.Caliber.Delete(oldItem);
                                                }
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion
                            #region SytarexTypes
                            case Sites.SytarexTypes:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        SytarexTypes newItem = JsonConvert.DeserializeObject<SytarexTypes>(command.JsonModel);
                                        if (newItem is not null)
                                        {
                                            await App.Engine.Database.SytarexType.Save(new SytarexTypes(newItem));
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            newItem = JsonConvert.DeserializeObject<SytarexTypes>(command.JsonModel);
                                            if (newItem is not null)
                                            {
                                                SytarexTypes oldItem = await App.Engine.Database.SytarexType.Find(newItem.ExternalNumber);
                                                if (oldItem is not null)
                                                {
                                                    await App.Engine.Database.SytarexType.Delete(oldItem);
                                                }
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion
                            #region SytarexResults
                            case Sites.SytarexResults:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        SytarexResults newItem = JsonConvert.DeserializeObject<SytarexResults>(command.JsonModel);
                                        if (newItem is not null)
                                        {
                                            await App.Engine.Database.SytarexResult.Save(new SytarexResults(newItem));
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            newItem = JsonConvert.DeserializeObject<SytarexResults>(command.JsonModel);
                                            if (newItem is not null)
                                            {
                                                SytarexResults oldItem = await App.Engine.Database.SytarexResult.Find(newItem.ExternalNumber);
                                                if (oldItem is not null)
                                                {
                                                    await App.Engine.Database.SytarexResult.Delete(oldItem);
                                                }
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion
                            #region SytarexCards
                            case Sites.SytarexCards:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        SytarexCards newItem = JsonConvert.DeserializeObject<SytarexCards>(command.JsonModel);
                                        if (newItem is not null)
                                        {
                                            await App.Engine.Database.SytarexCard.Save(new SytarexCards(newItem));
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            newItem = JsonConvert.DeserializeObject<SytarexCards>(command.JsonModel);
                                            if (newItem is not null)
                                            {
                                                SytarexCards oldItem = await App.Engine.Database.SytarexCard.Find(newItem.ExternalNumber);
                                                if (oldItem is not null)
                                                {
                                                    await App.Engine.Database.SytarexCard.Delete(oldItem);
                                                }
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion
                            #region UserTagTypes
                            case Sites.UserTagTypes:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        UserTagTypes newItem = JsonConvert.DeserializeObject<UserTagTypes>(command.JsonModel);
                                        if (newItem is not null)
                                        {
                                            await App.Engine.Database.UserTagTypes.Save(new UserTagTypes(newItem));
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            newItem = JsonConvert.DeserializeObject<UserTagTypes>(command.JsonModel);
                                            if (newItem is not null)
                                            {
                                                UserTagTypes oldItem = await App.Engine.Database.UserTagTypes.Find(newItem.ExternalNumber);
                                                if (oldItem is not null)
                                                {
                                                    await App.Engine.Database.UserTagTypes.Delete(oldItem);
                                                }
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion
                            #region UserTags
                            case Sites.UserTags:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        UserTags newItem = JsonConvert.DeserializeObject<UserTags>(command.JsonModel);
                                        if (newItem is not null)
                                        {
                                            await App.Engine.Database.UserTags.Save(new UserTags(newItem));
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            newItem = JsonConvert.DeserializeObject<UserTags>(command.JsonModel);
                                            if (newItem is not null)
                                            {
                                                UserTags oldItem = await App.Engine.Database.UserTags.Find(newItem.ExternalNumber);
                                                if (oldItem is not null)
                                                {
                                                    await App.Engine.Database.UserTags.Delete(oldItem);
                                                }
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion
                            #region Settings
                            case Sites.Settings:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Withdrawn:
                                    case CommandTypes.Edit:
                                        Setting newItem = JsonConvert.DeserializeObject<Setting>(command.JsonModel);
                                        if (newItem is not null)
                                        {
                                            await App.Engine.Database.Setting.Save(new Setting(newItem));
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            newItem = JsonConvert.DeserializeObject<Setting>(command.JsonModel);
                                            if (newItem is not null)
                                            {
                                                Setting oldItem = await App.Engine.Database.Setting.Find(newItem.ExternalNumber);
                                                if (oldItem is not null)
                                                {
                                                    await App.Engine.Database.Setting.Delete(oldItem);
                                                }
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion
                            #region UserSettings
                            case Sites.UserSettings:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        UserSettings newItem = JsonConvert.DeserializeObject<UserSettings>(command.JsonModel);
                                        if (newItem is not null)
                                        {
                                            await App.Engine.Database.UserSettings.Save(new UserSettings(newItem));
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            newItem = JsonConvert.DeserializeObject<UserSettings>(command.JsonModel);
                                            if (newItem is not null)
                                            {
                                                UserSettings oldItem = await App.Engine.Database.UserSettings.Find(newItem.ExternalNumber);
                                                if (oldItem is not null)
                                                {
                                                    await App.Engine.Database.UserSettings.Delete(oldItem);
                                                }
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion
                            #region CanteenItems
                            case Sites.CanteenItems:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        CanteenItems newItem = JsonConvert.DeserializeObject<CanteenItems>(command.JsonModel);
                                        if (newItem is not null)
                                        {
                                            await App.Engine.Database.CanteenItems.Save(new CanteenItems(newItem));
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            newItem = JsonConvert.DeserializeObject<CanteenItems>(command.JsonModel);
                                            if (newItem is not null)
                                            {
                                                CanteenItems oldItem = await App.Engine.Database.CanteenItems.Find(newItem.ExternalNumber);
                                                if (oldItem is not null)
                                                {
                                                    await App.Engine.Database.CanteenItems.Delete(oldItem);
                                                }
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion
                            #region IntroduceeRegister
                            case Sites.IntroduceeRegister:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        IntroduceeRegister newItem = JsonConvert.DeserializeObject<IntroduceeRegister>(command.JsonModel);
                                        if (newItem is not null)
                                        {
                                            await App.Engine.Database.IntroduceeRegister.Save(new IntroduceeRegister(newItem));
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            newItem = JsonConvert.DeserializeObject<IntroduceeRegister>(command.JsonModel);
                                            if (newItem is not null)
                                            {
                                                IntroduceeRegister oldItem = await App.Engine.Database.IntroduceeRegister.Find(newItem.ExternalNumber);
                                                if (oldItem is not null)
                                                {
                                                    await App.Engine.Database.IntroduceeRegister.Delete(oldItem);
                                                }
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion

                            #region SaveWeaponResponse
                            case Sites.SaveWeaponResponse:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        SaveWeaponResponse newItem = JsonConvert.DeserializeObject<SaveWeaponResponse>(command.JsonModel);
                                        if (newItem is not null)
                                        {
                                            await App.Engine.Database.SaveWeaponResponse.Save(new SaveWeaponResponse(newItem));
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            newItem = JsonConvert.DeserializeObject<SaveWeaponResponse>(command.JsonModel);
                                            if (newItem is not null)
                                            {
                                                SaveWeaponResponse oldItem = await App.Engine.Database.SaveWeaponResponse.Find(newItem.ExternalNumber);
                                                if (oldItem is not null)
                                                {
                                                    await App.Engine.Database.SaveWeaponResponse.Delete(oldItem);
                                                }
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion
                            #region WeaponHandoutHistory
                            case Sites.SaveWeaponHandoutHistoryResponse:
                                switch (command.Type)
                                {
                                    case CommandTypes.Add:
                                    case CommandTypes.Edit:
                                        SaveWeaponHandoutHistoryResponse newItem = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse>(command.JsonModel);
                                        if (newItem is not null)
                                        {
                                            await App.Engine.Database.SaveWeaponHandoutHistoryResponse.Save(new SaveWeaponHandoutHistoryResponse(newItem));
                                        }
                                        break;

                                    case CommandTypes.Remove:
                                        if (command.JsonModel != null)
                                        {
                                            newItem = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse>(command.JsonModel);
                                            if (newItem is not null)
                                            {
                                                SaveWeaponHandoutHistoryResponse oldItem = await App.Engine.Database.SaveWeaponHandoutHistoryResponse.Find(newItem.ExternalNumber);
                                                if (oldItem is not null)
                                                {
                                                    await App.Engine.Database.SaveWeaponHandoutHistoryResponse.Delete(oldItem);
                                                }
                                            }
                                        }
                                        break;
                                }
                                continue;
                            #endregion
                        }
                    }

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        NewRelic.MAUIPlugin.NewRelic.ShowToast($"Done updateting data {response.Commands.Count()}");
                    });
                    lastRequest = null;
                    MainThread.BeginInvokeOnMainThread(() => { NewRelic.MAUIPlugin.NewRelic.ShowToast("Live Sync ended"); });
                }
            }
        }

        public async void StartSync()
        {
            if (Check.Network())
            {
#if !DEBUG
                if (await App.Engine.Database.Setting.Value(SettingsTypes.IsSyncing, bool.Parse))
#else
                if (true)
#endif
                {

                    if (masterTask is null || masterTask.IsCompleted)
                    {
                        masterTask = Task.Run(handleMaster);
                    }
                    if (pollTask is null || pollTask.IsCompleted)
                    {
                        pollTask = Task.Run(() => { });
                    }
                }
            }
        }
    }
}
