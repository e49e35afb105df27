using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.BrivevioApi;
using PrinoVex.Helpers;
using PrinoVex.Library;
using System.Diagnostics;
using EASendMail;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using Model = PrinoVex.BrivevioApi.Models;
using Client = System.Net.Http.HttpClient;
using Formatting = Newtonsoft.Json.Formatting;
using EAMessage = EASendMail.MailMessage;

#if IOS
using SystemConfiguration;
#endif
#if ANDROID
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Widget;
using ACR = Android.Content.Res;
#endif

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    private async Task ActionShooterIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            var shooter = await App.Engine.Database.GetShooterFullData(item.memberID);
            if (shooter != null)
            {
                shooter.walletCreditState = item.walletCreditState;
                shooter.walletDebitState = item.walletDebitState;
                shooter.walletTransactionGuid = item.walletTransactionGuid;
                shooter.walletCreditDateIso = item.walletCreditDateIso;
                shooter.walletDebitDateIso = item.walletDebitDateIso;
                shooter.walletDebitMutation = item.walletDebitMutation;
                shooter.walletDebitSaldo = item.walletDebitSaldo;
                shooter.walletCreditState = item.walletCreditState;
                shooter.walletCreditMutation = item.walletCreditMutation;
                shooter.walletCreditSaldo = item.walletCreditSaldo;
                shooter.walletSettlementID = item.settlementID;

                await App.Engine.Database.SaveShooter(shooter, true);
                await Helpers.Alert.AsynchronousUI("Live sync", Languages.Translation.GetMauiText("Messages.NewShooterSynchronized", "A new shooter named #shooternaam# has been added.").Replace("#shooternaam#", shooter.lastName));
            }
        }
        catch (Exception exc)
        {
            await Alert.AsynchronousMessage(exc.Message);
        }
    }

    private async Task ActionWeaponTypesIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            await App.Engine.Database.SaveWeaponType(item.item, true);
        }
        catch (Exception exc)
        {
            await Alert.AsynchronousMessage(exc.Message);
        }
    }

    private async Task ActionCaliberTypesIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            await App.Engine.Database.SaveCaliberType(item.item, true);
        }
        catch (Exception exc)
        {
            await Alert.AsynchronousMessage(exc.Message);
        }
    }

    private async Task ActionCaliberIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            await App.Engine.Database.SaveCaliber(item.item, true);
        }
        catch (Exception exc)
        {
            await Alert.AsynchronousMessage(exc.Message);
        }
    }

    private async Task ActionWeaponCategoryIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            await App.Engine.Database.SaveWeaponCategory(item.item, true);
        }
        catch (Exception exc)
        {
            await Alert.AsynchronousMessage(exc.Message);
        }
    }

    private async Task ActionWeaponIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            var result = await App.Engine.Database.SaveWeapon(item.item, true);
            if (result.Result)
            {
                await Helpers.Alert.AsynchronousUI("Live sync", Languages.Translation.GetMauiText("Messages.WeaponSynchronized", "A new weapon with serialnummer #serialnummer# has been added.").Replace("#serialnummer#", result.Weapon.serialNumber));
            }
        }
        catch (Exception exc)
        {
            await Alert.AsynchronousMessage(exc.Message);
        }
    }

    private async Task ActionAmmunitionCategoriesIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            await App.Engine.Database.SaveAmmunitionCategory(item.item, true);
        }
        catch (Exception exc)
        {
            await Alert.AsynchronousMessage(exc.Message);
        }
    }

    private async Task ActionAmmunitionIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            var result = await App.Engine.Database.SaveAmmunition(item.item, true);
            if (result.Result)
            {
                await Helpers.Alert.AsynchronousUI("Live sync", Languages.Translation.GetMauiText("Messages.AmmunitionSynchronized", "A new ammunition has been added."));
            }
        }
        catch (Exception exc)
        {
            await Alert.AsynchronousMessage(exc.Message);
        }
    }

    private async Task ActionTargetIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            var target = await App.Engine.Database.SaveTarget(item.item, true);
            await Helpers.Alert.AsynchronousUI("Live sync", Languages.Translation.GetMauiText("Messages.TargetSynchronized", "A new target has been added."));
        }
        catch (Exception exc)
        {
            await Alert.AsynchronousMessage(exc.Message);
        }
    }

    private async Task ActionWalletTransactionHistoryIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            await App.Engine.Database.SaveWalletTransactionHistory(item.item, true);
        }
        catch (Exception exc)
        {
            await Alert.AsynchronousMessage(exc.Message);
        }
    }

    private async Task ActionSalesDataHistoryIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            await App.Engine.Database.SaveSalesDataHistory(item.item, false);

            var det = item.items.Cast<SalesDataDetails>();
            foreach (var detail in det)
            {
                await App.Engine.Database.SaveSalesDataDetails(detail, false);
            }
        }
        catch (Exception exc)
        {
            await Alert.AsynchronousMessage(exc.Message);
        }
    }

    private async Task ActionAttendanceHistoryIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            var attendance = await App.Engine.Database.SaveAttendanceHistory(item.item, true);
            TaskHelper.RunNoReturn(async () =>
            {
                var result = await App.Engine.SendAttendanceNotificationSytarexCard(attendance, true);
                if (result.Result == Enums.OutgoingRequestCardResult.MessageAlreadySent && UserOptions.MessageAlreadyArrivedAt > attendance.dtDate)
                {
                    await App.Engine.SendAttendanceNotificationSytarexCard(attendance, false);
                }
            }, 1000);
            TaskHelper.RunNoReturn(async () =>
            {
                var shooter = await App.Engine.Database.GetShooter(attendance.member.Value);
                await App.Engine.SendAttendanceNotificationSignalR(attendance.description, attendance.member.Value);
            }, 5000);
        }
        catch (Exception exc)
        {
            await Alert.AsynchronousMessage(exc.Message);
        }
    }

    private async Task ActionCaliberTypesBatchIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            var batch = new List<BatchSaveParameter>();
            for (int i = 0; i < item.items.Count(); i++)
            {
                var par = new BatchSaveParameter()
                {
                    Data = item.items[i] as CaliberTypes,
                    NotifyChanges = false
                };
                batch.Add(par);
            }

            await App.Engine.Database.BulkLoadUploadItems(batch);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionCaliberBatchIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            var batch = new List<BatchSaveParameter>();
            for (int i = 0; i < item.items.Count(); i++)
            {
                var par = new BatchSaveParameter()
                {
                    Data = item.items[i] as Caliber,
                    NotifyChanges = false
                };
                batch.Add(par);
            }

            await App.Engine.Database.BulkLoadUploadItems(batch);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionWeaponTypesBatchIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            var batch = new List<BatchSaveParameter>();
            for (int i = 0; i < item.items.Count(); i++)
            {
                var par = new BatchSaveParameter()
                {
                    Data = item.items[i] as WeaponTypes,
                    NotifyChanges = false
                };
                batch.Add(par);
            }

            await App.Engine.Database.BulkLoadUploadItems(batch);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionAttendanceStatusTypesBatchIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            var batch = new List<BatchSaveParameter>();
            for (int i = 0; i < item.items.Count(); i++)
            {
                var par = new BatchSaveParameter()
                {
                    Data = item.items[i] as AttendanceStatusType,
                    NotifyChanges = false
                };
                batch.Add(par);
            }

            await App.Engine.Database.BulkLoadUploadItems(batch);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionWeaponCategoriesBatchIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            var batch = new List<BatchSaveParameter>();
            for (int i = 0; i < item.items.Count(); i++)
            {
                var par = new BatchSaveParameter()
                {
                    Data = item.items[i] as WeaponCategory,
                    NotifyChanges = false
                };
                batch.Add(par);
            }

            await App.Engine.Database.BulkLoadUploadItems(batch);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionMemberCategoriesBatchIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            var batch = new List<BatchSaveParameter>();
            for (int i = 0; i < item.items.Count(); i++)
            {
                var par = new BatchSaveParameter()
                {
                    Data = item.items[i] as MemberCategories,
                    NotifyChanges = false
                };
                batch.Add(par);
            }

            await App.Engine.Database.BulkLoadUploadItems(batch);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionAmmunitionCategoriesBatchIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            var batch = new List<BatchSaveParameter>();
            for (int i = 0; i < item.items.Count(); i++)
            {
                var par = new BatchSaveParameter()
                {
                    Data = item.items[i] as AmmunitionCategories,
                    NotifyChanges = false
                };
                batch.Add(par);
            }

            await App.Engine.Database.BulkLoadUploadItems(batch);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionUserRolesBatchIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            var batch = new List<BatchSaveParameter>();
            for (int i = 0; i < item.items.Count(); i++)
            {
                var par = new BatchSaveParameter()
                {
                    Data = item.items[i] as UserRoles,
                    NotifyChanges = false
                };
                batch.Add(par);
            }

            await App.Engine.Database.BulkLoadUploadItems(batch);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionWeaponIncomingBatch(RequestLiveSyncClientConnect item)
    {
        try
        {
            var batch = new List<BatchSaveParameter>();
            for (int i = 0; i < item.items.Count(); i++)
            {
                var par = new BatchSaveParameter()
                {
                    Data = item.items[i] as Weapon,
                    NotifyChanges = false
                };
                batch.Add(par);
            }

            await App.Engine.Database.BulkLoadUploadItems(batch);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionAttendanceHistoryIncomingBatch(RequestLiveSyncClientConnect item)
    {
        try
        {
            var batch = new List<BatchSaveParameter>();
            for (int i = 0; i < item.items.Count(); i++)
            {
                var par = new BatchSaveParameter()
                {
                    Data = item.items[i] as AttendanceHistory
                };
                batch.Add(par);
            }

            await App.Engine.Database.BulkLoadUploadItems(batch);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionCanteenIncomingBatch(RequestLiveSyncClientConnect item)
    {
        try
        {
            var batch = new List<BatchSaveParameter>();
            for (int i = 0; i < item.items.Count(); i++)
            {
                var par = new BatchSaveParameter()
                {
                    Data = item.items[i] as CanteenItems
                };
                batch.Add(par);
            }

            await App.Engine.Database.BulkLoadUploadItems(batch);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionHandoutHistoryIncomingBatch(RequestLiveSyncClientConnect item)
    {
        try
        {
            var batch = new List<BatchSaveParameter>();
            for (int i = 0; i < item.items.Count(); i++)
            {
                var par = new BatchSaveParameter()
                {
                    Data = item.items[i] as SaveWeaponHandoutHistoryResponse
                };
                batch.Add(par);
            }

            await App.Engine.Database.BulkLoadUploadItems(batch);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionIntroduceeRegisterIncomingBatch(RequestLiveSyncClientConnect item)
    {
        try
        {
            var batch = new List<BatchSaveParameter>();
            for (int i = 0; i < item.items.Count(); i++)
            {
                var par = new BatchSaveParameter()
                {
                    Data = item.items[i] as IntroduceeRegister
                };
                batch.Add(par);
            }

            await App.Engine.Database.BulkLoadUploadItems(batch);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionSytarexTypesIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            await App.Engine.Database.SaveSytarexType(item.item as SytarexTypes, true);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionSytarexResultsIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            await App.Engine.Database.SaveSytarexResult(item.item as SytarexResults, true);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionSytarexCardsIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            await App.Engine.Database.SaveSytarexCard(item.item as SytarexCards, true);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionWeaponCategoriesIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            await App.Engine.Database.SaveWeaponCategory(item.item as WeaponCategory, true);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionUserTagTypesIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            await App.Engine.Database.SaveUserTagType(item.item as UserTagTypes, true);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionUserTagsIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            await App.Engine.Database.SaveUserTag(item.item as UserTags, true);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionGlobalSettingIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            await App.Engine.Database.SaveSetting(item.item as Setting, true);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async Task ActionUserSettingsIncoming(RequestLiveSyncClientConnect item)
    {
        try
        {
            await App.Engine.Database.SaveUserSettings(item.item as UserSettings, true);
        }
        catch (Exception exc)
        {
            Debug.WriteLine(exc.Message);
        }
    }

    private async void LiveSyncServerRequestIncoming(object? sender, LiveSyncServerRequestEventArgs e)
    {
        try
        {
            switch (e.Request.Request)
            {
                case LiveSyncCommands.ShooterIncoming:
                    ActionShooterIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.WeaponTypesIncoming:
                    ActionWeaponTypesIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.CaliberTypesIncoming:
                    ActionCaliberTypesIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.CaliberTypesBatchIncoming:
                    ActionCaliberTypesBatchIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.CaliberBatchIncoming:
                    ActionCaliberBatchIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.CaliberIncoming:
                    ActionCaliberIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.WeaponCategoryIncoming:
                    ActionWeaponCategoryIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.WeaponIncoming:
                    ActionWeaponIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.AmmunitionCategoriesIncoming:
                    ActionAmmunitionCategoriesIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.AmmunitionIncoming:
                    ActionAmmunitionIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.TargetIncoming:
                    ActionTargetIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.WalletTransactionHistoryIncoming:
                    ActionWalletTransactionHistoryIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.SalesDataHistoryIncoming:
                    ActionSalesDataHistoryIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.AttendanceHistoryIncoming:
                    ActionAttendanceHistoryIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.WeaponTypesBatchIncoming:
                    ActionWeaponTypesBatchIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.AttendanceStatusTypesBatchIncoming:
                    ActionAttendanceStatusTypesBatchIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.WeaponCategoriesBatchIncoming:
                    ActionWeaponCategoriesBatchIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.MemberCategoriesBatchIncoming:
                    ActionMemberCategoriesBatchIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.AmmunitionCategoriesBatchIncoming:
                    ActionAmmunitionCategoriesBatchIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.UserRolesBatchIncoming:
                    ActionUserRolesBatchIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.WeaponIncomingBatch:
                    ActionWeaponIncomingBatch((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.AttendanceHistoryIncomingBatch:
                    ActionAttendanceHistoryIncomingBatch((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.CanteenIncomingBatch:
                    ActionCanteenIncomingBatch((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.HandoutHistoryIncomingBatch:
                    ActionHandoutHistoryIncomingBatch((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.IntroduceeRegisterIncomingBatch:
                    ActionIntroduceeRegisterIncomingBatch((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.SytarexTypesIncoming:
                    ActionSytarexTypesIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.SytarexResultsIncoming:
                    ActionSytarexResultsIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.SytarexCardsIncoming:
                    ActionSytarexCardsIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.WeaponCategoriesIncoming:
                    ActionWeaponCategoriesIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.UserTagTypesIncoming:
                    ActionUserTagTypesIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.UserTagsIncoming:
                    ActionUserTagsIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.GlobalSettingIncoming:
                    ActionGlobalSettingIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                case LiveSyncCommands.UserSettingsIncoming:
                    ActionUserSettingsIncoming((RequestLiveSyncClientConnect)e.Request);
                    break;
                default:
                    break;
            }
        }
        catch (Exception ex)
        {
            Send(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = e.Request.Request, Data = "Failed" }), "Response_" + e.Request.Request);
        }

    }
}
