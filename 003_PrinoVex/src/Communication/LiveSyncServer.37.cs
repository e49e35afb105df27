using PrinoVex.Communication.Models;
using PrinoVex.Controls.Shooter;
using PrinoVex.Database.Models;
using PrinoVex.Enums;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.MVVM.Models;
using Newtonsoft.Json;
using System.Net;
using System.Net.Sockets;
#if WINDOWS
using System.Printing;
#endif

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        private async void OnSyncedClientCommands(ClientServerRequest ServerRequest)
        {
            switch (ServerRequest.Command)
            {
                case "Response_AttendanceHistoryStart":
                    {
                        var Query = JsonConvert.DeserializeObject<AttendanceHistory>(ServerRequest.Data);
                        string s = string.Empty;
                        break;
                    }
                case "Response_CaliberTypesUpdated":
                    {
                        CaliberTypes CaliberTypes = JsonConvert.DeserializeObject<CaliberTypes>(ServerRequest.Data);
                        await App.Engine.Database.SaveCaliberType(CaliberTypes, true);
                        break;
                    }
                case "Response_WeaponCategoryUpdated":
                    {
                        WeaponCategory WeaponCategory = JsonConvert.DeserializeObject<WeaponCategory>(ServerRequest.Data);
                        App.Engine.MessageQueue.WeaponCategoryUpdated(WeaponCategory);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + ServerRequest.Request,
                            Data = ServerRequest.Data,
                        }), "Response_" + ServerRequest.Request);
                        break;
                    }
                case "Response_WeaponTypesUpdated":
                    {
                        WeaponTypes WeaponTypes = JsonConvert.DeserializeObject<WeaponTypes>(ServerRequest.Data);
                        await App.Engine.SyncUtils.SyncExecute(new WeaponTypesSyncDownToDevice(App.Engine.SyncUtilsSynchronizationInterface, WeaponTypes), WeaponTypes.GetSyncUtilSyncStorageName());
                        break;
                    }
                case "Response_AttendanceStatusTypeUpdated":
                    {
                        AttendanceStatusType AttendanceStatusType = JsonConvert.DeserializeObject<AttendanceStatusType>(ServerRequest.Data);
                        await App.Engine.SyncUtils.SyncExecute(new AttendanceStatusTypeSyncDownToDevice(App.Engine.SyncUtilsSynchronizationInterface, AttendanceStatusType), AttendanceStatusType.GetSyncUtilSyncStorageName());
                        break;
                    }
                case "Response_MemberCategoriesUpdated":
                    {
                        MemberCategories MemberCategories = JsonConvert.DeserializeObject<MemberCategories>(ServerRequest.Data);
                        await App.Engine.SyncUtils.SyncExecute(new MemberCategoriesDownToDevice(App.Engine.SyncUtilsSynchronizationInterface, MemberCategories), MemberCategories.GetSyncUtilSyncStorageName());
                        break;
                    }
                case "Response_UserRolesUpdated":
                    {
                        UserRoles UserRoles = JsonConvert.DeserializeObject<UserRoles>(ServerRequest.Data);
                        await App.Engine.SyncUtils.SyncExecute(new UserRolesSyncDownToDevice(App.Engine.SyncUtilsSynchronizationInterface, UserRoles), UserRoles.GetSyncUtilSyncStorageName());
                        break;
                    }
                case "Response_CanteenItemsUpdated":
                    {
                        CanteenItems CanteenItems = JsonConvert.DeserializeObject<CanteenItems>(ServerRequest.Data);
                        await App.Engine.SyncUtils.SyncExecute(new CanteenItemsSyncDownToDevice(App.Engine.SyncUtilsSynchronizationInterface, CanteenItems), CanteenItems.GetSyncUtilSyncStorageName());
                        break;
                    }
                case "Response_SaveWeapon":
                    {
                        SaveWeaponResponse SaveWeaponResponse = JsonConvert.DeserializeObject<SaveWeaponResponse>(ServerRequest.Data);
                        App.Engine.MessageQueue.WeaponAdded(SaveWeaponResponse.Weapon, SaveWeaponResponse.StoreInDatabase);

                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + ServerRequest.Request,
                            Data = ServerRequest.Data,
                        }), "Response_" + ServerRequest.Request);
                        break;
                    }
                case "Response_AmmunitionCategoryUpdated":
                    {
                        AmmunitionCategories AmmunitionCategory = JsonConvert.DeserializeObject<AmmunitionCategories>(ServerRequest.Data);
                        App.Engine.MessageQueue.AmmunitionCategoryUpdatedViaServer(AmmunitionCategory);

                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + ServerRequest.Request,
                            Data = ServerRequest.Data,
                        }), "Response_" + ServerRequest.Request);
                        break;
                    }
                case "Response_AmmunitionAdded":
                    {
                        Ammunition Ammunition = JsonConvert.DeserializeObject<Ammunition>(ServerRequest.Data);

                        App.Engine.MessageQueue.AmmunitionAdded(Ammunition);

                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + ServerRequest.Request,
                            Data = ServerRequest.Data,
                        }), "Response_" + ServerRequest.Request);

                        break;
                    }
                case "Response_TargetAdded":
                    {
                        Target Target = JsonConvert.DeserializeObject<Target>(ServerRequest.Data);
                        App.Engine.MessageQueue.TargetAdded(Target);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + ServerRequest.Request,
                            Data = ServerRequest.Data,
                        }), "Response_" + ServerRequest.Request);
                        break;
                    }
                case "Response_WalletUpdate":
                    {
                        int count = 0;
                        bool failed = false;

                        List<WalletTransactionHistory> Histories = JsonConvert.DeserializeObject<List<WalletTransactionHistory>>(ServerRequest.Data);
                        foreach (var Entry in Histories)
                        {
                            try
                            {
                                if (await App.Engine.MessageQueue.WalletUpdate(Entry, false))
                                {
                                    count++;
                                }
                            }
                            catch (Exception Ex)
                            {
                                failed = true;
                            }
                        }
                        if (count > 0)
                        {
                            App.Engine.DashboardView?.StateHasChanged();
                            App.Engine.WalletAdministrationView?.StateHasChanged();
                            App.Engine.WalletSortingView?.StateHasChanged();
                        }
                        if (!failed)
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + ServerRequest.Request,
                            Data = ServerRequest.Data,
                        }), "Response_" + ServerRequest.Request);
                        break;
                    }
                case "Response_SalesDataHistoryStart":
                    {
                        SalesDataHistory? SalesDataHistory = JsonConvert.DeserializeObject<SalesDataHistory>(ServerRequest.Data);
                        if (SalesDataHistory != null)
                        {
                            App.Engine.MessageQueue.BailSalesInsertByHistory(SalesDataHistory);
                        }
                        break;
                    }
                case "Response_AttendanceHistory":
                    {
                        AttendanceHistory AttendanceHistory = JsonConvert.DeserializeObject<AttendanceHistory>(ServerRequest.Data);
                        App.Engine.MessageQueue.AttendanceWrapup(AttendanceHistory);
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + ServerRequest.Request,
                            Data = ServerRequest.Data,
                        }), "Response_" + ServerRequest.Request);
                        break;
                    }
                case "Response_CheckStart":
                    {
                        break;
                    }
                case "Response_CheckEnd":
                    {
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + ServerRequest.Request,
                            Data = ServerRequest.Data,
                        }), "Response_" + ServerRequest.Request);
                        break;
                    }
                case "Response_OnReceiveIntroduceeRegistered":
                    {
                        if (App.Engine.Config.LocalEvent)
                        {
                            IntroduceeRegister? Introducee = JsonConvert.DeserializeObject<IntroduceeRegister>(ServerRequest.Data);
                            if (Introducee != null)
                            {
#if ANDROID
                                Android.Util.Log.Debug("MESSAGE_QUEUE", "Introducee received ShooterID:" + Introducee.Shooter.ID);
#endif
                                await App.Engine.SyncUtils.WaitForPendingSaveOperation(Introducee.Shooter);
                                await App.Engine.Database.SaveShooter(Introducee.Shooter);
                                await App.Engine.Database.SaveUser(Introducee.User);

                                ShooterDataModel Shooter = App.Engine.DatabaseHelperMethods.ShooterDataModelToDatabase(Introducee.Shooter);
                                await App.Engine.DatabaseHelperMethods.LoadShooterExtraData(Shooter);

                                App.Engine.MessageQueue.OnReceiveIntroduceeRegistered(Shooter, Introducee.GenerateShooterEvent, Introducee.DisplayInView);
                            }
                        }
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + ServerRequest.Request,
                            Data = ServerRequest.Data,
                        }), "Response_" + ServerRequest.Request);
                        break;
                    }
                case "Response_SaveWeaponHandoutHistory":
                    {
                        if (App.Engine.Config.LocalEvent)
                        {
                            SaveWeaponHandoutHistoryResponse? SaveWeaponHandoutHistoryResponse = JsonConvert.DeserializeObject<SaveWeaponHandoutHistoryResponse>(ServerRequest.Data);
                            if (SaveWeaponHandoutHistoryResponse != null)
                            {
#if ANDROID
                                Android.Util.Log.Debug("MESSAGE_QUEUE", "SaveWeaponHandoutHistoryResponse received WeaponID:" + SaveWeaponHandoutHistoryResponse.Weapon.ID);
#endif
                                await App.Engine.Database.SaveWeapon(SaveWeaponHandoutHistoryResponse.Weapon);
                                await App.Engine.Database.SaveWeaponHandoutHistory(SaveWeaponHandoutHistoryResponse.History);
                            }
                        }
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + ServerRequest.Request,
                            Data = ServerRequest.Data,
                        }), "Response_" + ServerRequest.Request);
                        break;
                    }
                case "Response_SytarexRegistrationChange":
                    {
                        SytarexTypes? SytarexTypes = JsonConvert.DeserializeObject<SytarexTypes>(ServerRequest.Data);
                        if (SytarexTypes != null)
                        {
#if ANDROID
                            Android.Util.Log.Debug("MESSAGE_QUEUE", "SytarexTypes received SytarexTypes:" + SytarexTypes.ID);
#endif
                            await App.Engine.SytarexReader.SytarexRegistrationChangeViaServer(true, SytarexTypes);
                        }
                        break;
                    }
                case "Response_SytarexRegistrationChangeComplete":
                    {
                        SytarexResults? SytarexResults = JsonConvert.DeserializeObject<SytarexResults>(ServerRequest.Data);
                        if (SytarexResults != null)
                        {
#if ANDROID
                            Android.Util.Log.Debug("MESSAGE_QUEUE", "SytarexResults received SytarexTypes:" + SytarexResults.ID);
#endif
                            await App.Engine.SytarexReader.SytarexRegistrationChangeCompleteViaServer(SytarexResults, true);
                        }
                        break;
                    }
                case "Response_UsedSytarexCards":
                    {
                        DataSyncDatabaseModelContainer<SytarexCards>? SytarexCards = JsonConvert.DeserializeObject<DataSyncDatabaseModelContainer<SytarexCards>>(ServerRequest.Data);
                        if (SytarexCards != null)
                        {
#if ANDROID
                            Android.Util.Log.Debug("MESSAGE_QUEUE", "UsedSytarexCards received UsedSytarexCards:" + SytarexCards.Models.Count);
#endif
                            foreach (var MessageSytarexCards in SytarexCards.Models)
                            {
                                await App.Engine.Database.SaveSytarexCard(MessageSytarexCards);
                            }
                        }
                        break;
                    }
                case "Response_OnReceiveCodeBehindReload":
                    {
                        if (App.Engine.Config.LocalEvent)
                        {
                            CmdReceiveCodeBehindReload? CmdReceiveCodeBehindReload = JsonConvert.DeserializeObject<CmdReceiveCodeBehindReload>(ServerRequest.Data);
                            if (CmdReceiveCodeBehindReload != null)
                            {
                                if (CmdReceiveCodeBehindReload.MultiAdministration)
                                {
                                    if (App.Engine.MultiAdministrationView != null)
                                    {
                                        await App.Engine.MultiAdministrationView.OnReceiveViaServer(CmdReceiveCodeBehindReload.Records, CmdReceiveCodeBehindReload.Data, CmdReceiveCodeBehindReload.HumanResource);
                                    }
                                }
                                else
                                {
                                    if (App.Engine.ShooterAdministrationView != null)
                                    {
                                        await App.Engine.ShooterAdministrationView.OnReceiveViaServer(CmdReceiveCodeBehindReload.Record, CmdReceiveCodeBehindReload.Data, CmdReceiveCodeBehindReload.HumanResource);
                                    }
                                }
                            }
                        }
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + ServerRequest.Request,
                            Data = ServerRequest.Data,
                        }), "Response_" + ServerRequest.Request);
                        break;
                    }
                case "Response_UserTagTypesUpdated":
                    {
                        UserTagTypes UserTagTypes = JsonConvert.DeserializeObject<UserTagTypes>(ServerRequest.Data);
                        await App.Engine.SyncUtils.SyncExecute(new UserTagTypesSyncDownToDevice(App.Engine.SyncUtilsSynchronizationInterface, UserTagTypes), UserTagTypes.GetSyncUtilSyncStorageName());
                        break;
                    }
                case "Response_UserTagsUpdated":
                    {
                        UserTags UserTags = JsonConvert.DeserializeObject<UserTags>(ServerRequest.Data);
                        await App.Engine.SyncUtils.SyncExecute(new UserTagsSyncDownToDevice(App.Engine.SyncUtilsSynchronizationInterface, UserTags), UserTags.GetSyncUtilSyncStorageName());
                        break;
                    }
                case "Response_SettingUpdated":
                    {
                        Setting Setting = JsonConvert.DeserializeObject<Setting>(ServerRequest.Data);
                        await App.Engine.SyncUtils.SyncExecute(new SettingSyncDownToDevice(App.Engine.SyncUtilsSynchronizationInterface, Setting), Setting.GetSyncUtilSyncStorageName());
                        break;
                    }
                case "Response_UserSettingsUpdated":
                    {
                        UserSettings UserSettings = JsonConvert.DeserializeObject<UserSettings>(ServerRequest.Data);
                        await App.Engine.SyncUtils.SyncExecute(new UserSettingsSyncDownToDevice(App.Engine.SyncUtilsSynchronizationInterface, UserSettings), UserSettings.GetSyncUtilSyncStorageName());
                        break;
                    }
                case "Response_RequestConnect":
                    {
                        RequestLiveSyncClientConnect? request = JsonConvert.DeserializeObject<RequestLiveSyncClientConnect>(ServerRequest.Data);
                        if (request != null)
                        {
                            if (request.Instance == Helpers.SyncUtils.EnumSyncInstance.ShooterAdministrationView)
                            {
                                ShooterAdministrationView.ConnectedLiveSync connectedLiveSync = new(request.IPAddress, request.Device, StyleEnums.GetDeviceType());
                                if (App.Engine.ShooterAdministrationView != null)
                                {
                                    App.Engine.ShooterAdministrationView.PopupConnectedLiveSync(connectedLiveSync);
                                }
                                else
                                {
                                    await App.Current.Windows[0].Page.ShowPopupAsync(connectedLiveSync, CancellationToken.None);
                                }
                            }
                        }
                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_" + ServerRequest.Request,
                            Data = ServerRequest.Data,
                        }), "Response_" + ServerRequest.Request);
                        break;
                    }
                case "Response_PDFASPX":
                    {
                        // Deserialize your PDF Data
                        PdfResult PdfResult = JsonConvert.DeserializeObject<PdfResult>(ServerRequest.Data);

                        try
                        {
                            // Create a file from the Base64 string
                            // We use a temp path so that the Android Print Service can find the file
                            string tempPath = GetCacheFilePath(PdfResult.Filename);
                            File.WriteAllBytes(tempPath, PdfHelper.GetDecodedFromBase64String(PdfResult.Base64));

#if ANDROID
                            // Native Android Print Logic
                            var adapter = new PrintDocument(tempPath);

                            Android.Net.Uri bodyUri = Android.Net.Uri.Parse(PrintHelper.PRINT_LAYOUT_ORIENTATION_PORTRAIT);

                            AndroidPrint(adapter);
#endif

                            // Send a confirmation back to the server
                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                            {
                                RequestID = "Response_" + ServerRequest.Request,
                                Status = true
                            }), "Response_" + ServerRequest.Request);
                        }
                        catch (Exception Ex)
                        {
#if ANDROID
                            Android.Util.Log.Error("DEVP", "Error printing PDF " + Ex.Message);
#endif
                        }
                        break;
                    }
                case "Response_PDFPrint":
                    {
                        string ApplicationSchemeTemp = Preferences.Default.Get("ApplicationScheme", "");
                        try
                        {
                            Preferences.Default.Set("ApplicationScheme", "LightTheme");
                            Application.Current.UserAppTheme = Helpers.Theme.SetLightTheme(App.Engine.UserTags);

                            VersionTracking.Default.Track();

                            // Deserialize your PDF Data
                            PdfResult PdfResult = JsonConvert.DeserializeObject<PdfResult>(ServerRequest.Data);

                            App.Current.UserAppTheme = AppTheme.Light;
#if ANDROID
                            // Create a file from the Base64 string
                            // We use a temp path so that the Android Print Service can find the file
                            string tempPath = GetCacheFilePath(PdfResult.Filename);
                            File.WriteAllBytes(tempPath, PdfHelper.GetDecodedFromBase64String(PdfResult.Base64));

                            // Native Android Print Logic
                            var adapter = new PrintDocument(tempPath);

                            Android.Net.Uri printLayoutUri = Android.Net.Uri.Parse(PrintHelper.PRINT_LAYOUT_ORIENTATION_PORTRAIT);

                            AndroidPrint(adapter);
#endif

                            return;
                        }
                        catch (Exception Ex)
                        {
                            var msgPrintingFailed = App.Engine.MessagePopupView.Queue1.Enqueue(this.GetType().Name, "Title", AppResources.msgPrintingFailed, StyleEnums.MessagePopUpStatus.Error, "OK", "", CancellationToken.None);
                            MessageDispatcher.Send(App.Engine.MessagePopupView, Database.Manager.MessagePopupMessages.Show);

                            string? IPAddress = App.Engine.SyncUtilsVisitors.FirstOrDefault()?.Value.IPAddress;
                            if (IPAddress != null)
                            {
                                _ = App.Engine.SyncUtilsVisitors.Remove(IPAddress, out _);
                            }
                            SyncUtilSyncStorage.RemoveFromSyncCalendar("All", EnumSyncInstance.MainPage, IPAddress, EnumSyncStorageType.MainPage, EnumSyncInstance.MainPage.DeviceTypeToString());
                        }
                        finally
                        {
                            var msgPrintingFinished = App.Engine.MessagePopupView.Queue1.Enqueue(this.GetType().Name, "Title", AppResources.msgPrintingFinished, StyleEnums.MessagePopUpStatus.Message, "OK", "", CancellationToken.None);
                            MessageDispatcher.Send(App.Engine.MessagePopupView, Database.Manager.MessagePopupMessages.Show);

                            Preferences.Default.Set("ApplicationScheme", ApplicationSchemeTemp);
                            Application.Current.UserAppTheme = AppTheme.Unspecified;
                        }
                        break;
                    }
                case "Response_ShooterDataModelUpdated":
                    {
                        ShooterDataModel Shooter = JsonConvert.DeserializeObject<ShooterDataModel>(ServerRequest.Data);
                        await App.Engine.DatabaseHelperMethods.LoadShooterExtraData(Shooter);
                        break;
                    }
                default:
                    {
                        string s = string.Empty;
                        break;
                    }
            }
        }

        private static string GetCacheFilePath(string fileName)
        {
            string basePath = Path.GetFullPath(FileSystem.CacheDirectory);
            string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            string baseWithSeparator = Path.EndsInDirectorySeparator(basePath) ? basePath : basePath + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(baseWithSeparator, StringComparison.Ordinal))
            {
                throw new IOException("File name resolves outside the cache directory.");
            }
            return fullPath;
        }
    }
}
