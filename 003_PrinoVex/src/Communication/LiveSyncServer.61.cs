/*
 * Implements several steps of the LiveSyncServer's bzm async state machine. Each step reads or
 * writes the shared request data and then stores the number of the next step in state. Every step
 * takes the same long list of ref parameters, so all of them share one set of locals, awaiters and
 * the machine itself; machine carries request fields such as wcr and wcw. One step hands a weapon
 * row guid to a background task and replies at once, one only moves the machine on, one collects a
 * weapon category result and builds an update message, and one returns a canteen PDF report and
 * then starts saving a setting. Replies are serialized into a ClientServerRequestResponse tagged
 * with Response_ plus the request name, and steps that begin an await pick one of two next states
 * depending on whether the task has already finished.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    private partial struct bzm : IAsyncStateMachine
    {
        /// <summary>
        /// Handles a request whose Data holds a JSON-encoded Guid. It builds a fresh bzg, copies
        /// machine.wci and the parsed Guid into it, runs bzg's wbt method through Task.Run and
        /// replies without waiting for that task. Because the reply goes out before wbt has
        /// necessarily run, the success text is sent whatever wbt later does, and an exception
        /// inside wbt cannot change or stop it. Nothing is awaited here, so the machine moves
        /// straight on to 396 with no completed-or-pending split.
        /// </summary>
        private static void AnySchemeAddHours(ref int state, ref int previousState, ref int attempt, Exception exception,
            ref int index, ref LiveSyncServer server, ref string message, ref int position, ref char separator,
            ref string text, ref string requestName, ref RequestLiveSyncClientConnect connectRequest,
            ref Exception caughtException, ref string response,
            ref TaskAwaiter<ShooterDataModel> shooterAwaiter, ref ShooterDataModel shooter, ref DateTime changeDate,
            ref string shooterResponse, ref TaskAwaiter<bool> boolAwaiter, ref string boolResponse,
            ref TaskAwaiter<Attendance> attendanceAwaiter, ref Attendance attendance, ref Guid rowGuid,
            ref string updateResponse,
            ref TaskAwaiter<WeaponCategory> weaponCategoryAwaiter, ref WeaponCategory weaponCategory,
            ref string weaponCategoryResponse,
            ref TaskAwaiter<Caliber> caliberAwaiter, ref Caliber caliber, ref string caliberResponse,
            ref TaskAwaiter<SaveWeaponResponse> saveWeaponAwaiter, ref SaveWeaponResponse saveWeaponResult,
            ref string saveWeaponResponse,
            ref TaskAwaiter<AmmunitionCategories> ammunitionCategoryAwaiter, ref AmmunitionCategories ammunitionCategory,
            ref string ammunitionCategoryResponse, ref TaskAwaiter<Ammunition> ammunitionAwaiter,
            ref Ammunition ammunition, ref string ammunitionResponse,
            ref TaskAwaiter<Target> targetAwaiter, ref Target target, ref string targetResponse,
            ref List<WalletTransactionHistory> walletTransactions,
            ref List<WalletTransactionHistory>.Enumerator walletTransactionEnumerator,
            ref WalletTransactionHistory walletTransaction, ref string walletResponse,
            ref SalesDataHistory salesHistory, ref string salesResponse,
            ref TaskAwaiter<AttendanceHistory> attendanceHistoryAwaiter, ref AttendanceHistory attendanceHistory,
            ref string attendanceHistoryResponse,
            ref TaskAwaiter<CaliberTypes> caliberTypeAwaiter, ref CaliberTypes caliberType, ref string caliberTypeResponse,
            ref TaskAwaiter<WeaponTypes> weaponTypeAwaiter, ref WeaponTypes weaponType, ref string weaponTypeResponse,
            ref TaskAwaiter<AttendanceStatusType> attendanceStatusAwaiter, ref AttendanceStatusType attendanceStatus,
            ref string attendanceStatusResponse,
            ref TaskAwaiter<MemberCategories> memberCategoryAwaiter, ref MemberCategories memberCategory,
            ref string memberCategoryResponse,
            ref TaskAwaiter<UserRoles> userRoleAwaiter, ref UserRoles userRole, ref string userRoleResponse,
            ref TaskAwaiter<CanteenItems> canteenItemAwaiter, ref CanteenItems canteenItem,
            ref TaskAwaiter voidAwaiter, ref string canteenResponse, ref string walletText, ref string walletRequestText,
            ref Wallet wallet, ref string walletSaveResponse,
            ref TaskAwaiter<IntroduceeRegister> introduceeAwaiter, ref string introduceeResponse,
            ref TaskAwaiter<SaveWeaponHandoutHistoryResponse> weaponHandoutAwaiter, ref bzf handoutState,
            ref string handoutResponse, ref bzg forwardState, ref string forwardResponse, ref bzh thirdState,
            ref string thirdResponse,
            ref bzi fourthState, ref string fourthResponse, ref bzj fifthState, ref string fifthResponse,
            ref string sytarexResponse,
            ref TaskAwaiter<SytarexTypes> sytarexTypeAwaiter, ref string sytarexTypeResponse,
            ref TaskAwaiter<SytarexResults> sytarexResultAwaiter, ref string sytarexResultResponse,
            ref TaskAwaiter<SytarexCards> sytarexCardAwaiter, ref string sytarexCardResponse,
            ref TaskAwaiter<UserTagTypes> userTagTypeAwaiter,
            ref string userTagTypeResponse, ref TaskAwaiter<UserTags> userTagAwaiter, ref string userTagResponse,
            ref TaskAwaiter<Setting> settingAwaiter, ref Setting setting, ref string settingResponse,
            ref TaskAwaiter<UserSettings> userSettingsAwaiter,
            ref TaskAwaiter<PrinoVex.Models.PdfResult> pdfAwaiter,
            ref PrinoVex.Models.PdfResult pdfResult,
            ref long ticks, ref string reportResponse, ref string finalResponse, ref Exception innerException,
            ref Exception outerException, ref bzm machine)
        {
            // A new bzg replaces whatever forwardState held from an earlier pass, so no field
            // values from a previous forward carry over into this one.
            var newForwardState = new bzg();

            forwardState = newForwardState;

            forwardState.wbs = machine.wci;

            // The reply text is cleared first. If the parse below throws, forwardResponse is left
            // empty rather than holding text from an earlier request.
            forwardResponse = string.Empty;

            // Data has to be a Guid written as a JSON string, i.e. the guid text in quotes.
            // Anything else makes JsonConvert throw here, before anything is queued or sent.
            forwardState.item = JsonConvert.DeserializeObject<Guid>(machine.wcr.Data);

            // Both fields are filled before this point so the background work does not see them
            // unset. Task.Run returns as soon as the work is queued, and the task is passed to
            // TaskExtensions.Forget rather than awaited, so this step carries on at once.
            Helpers.TaskExtensions.Forget(Task.Run(new Action(forwardState.wbt)));

            // Guid.ToString() with no format gives the hyphenated 8-4-4-4-12 hex form, which ends
            // the message so the caller can see which row was handed on.
            forwardResponse = $"Succesfully updated forwarded to GunCageDisplay weapon rowguid: {forwardState.item.ToString()}";

            // The same tag, for example Response_UpdateWeapon for a request named UpdateWeapon, is
            // set as RequestID and also passed as Send's second argument. The payload here is the
            // plain message string, not a nested JSON object as in the canteen report reply.
            server.Send(JsonConvert.SerializeObject(
                    new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{machine.wcr.Request}",
                        Data = forwardResponse
                    }),
                $"Response_{machine.wcr.Request}");

            state = 396;
        }

        /// <summary>
        /// Takes the full shared parameter list like the other steps but reads and changes none of
        /// it; its only effect is to move the machine to state 393.
        /// </summary>
        private static void AssemblyConfigurationAttributeaddTracingStatusChanged(ref int state, ref int previousState,
            ref int attempt, Exception exception,
            ref int index, ref LiveSyncServer server, ref string message, ref int position, ref char separator,
            ref string text, ref string requestName, ref RequestLiveSyncClientConnect connectRequest,
            ref Exception caughtException, ref string response,
            ref TaskAwaiter<ShooterDataModel> shooterAwaiter, ref ShooterDataModel shooter, ref DateTime changeDate,
            ref string shooterResponse, ref TaskAwaiter<bool> boolAwaiter, ref string boolResponse,
            ref TaskAwaiter<Attendance> attendanceAwaiter, ref Attendance attendance, ref Guid rowGuid,
            ref string updateResponse,
            ref TaskAwaiter<WeaponCategory> weaponCategoryAwaiter, ref WeaponCategory weaponCategory,
            ref string weaponCategoryResponse,
            ref TaskAwaiter<Caliber> caliberAwaiter, ref Caliber caliber, ref string caliberResponse,
            ref TaskAwaiter<SaveWeaponResponse> saveWeaponAwaiter, ref SaveWeaponResponse saveWeaponResult,
            ref string saveWeaponResponse,
            ref TaskAwaiter<AmmunitionCategories> ammunitionCategoryAwaiter, ref AmmunitionCategories ammunitionCategory,
            ref string ammunitionCategoryResponse, ref TaskAwaiter<Ammunition> ammunitionAwaiter,
            ref Ammunition ammunition, ref string ammunitionResponse,
            ref TaskAwaiter<Target> targetAwaiter, ref Target target, ref string targetResponse,
            ref List<WalletTransactionHistory> walletTransactions,
            ref List<WalletTransactionHistory>.Enumerator walletTransactionEnumerator,
            ref WalletTransactionHistory walletTransaction, ref string walletResponse,
            ref SalesDataHistory salesHistory, ref string salesResponse,
            ref TaskAwaiter<AttendanceHistory> attendanceHistoryAwaiter, ref AttendanceHistory attendanceHistory,
            ref string attendanceHistoryResponse,
            ref TaskAwaiter<CaliberTypes> caliberTypeAwaiter, ref CaliberTypes caliberType, ref string caliberTypeResponse,
            ref TaskAwaiter<WeaponTypes> weaponTypeAwaiter, ref WeaponTypes weaponType, ref string weaponTypeResponse,
            ref TaskAwaiter<AttendanceStatusType> attendanceStatusAwaiter, ref AttendanceStatusType attendanceStatus,
            ref string attendanceStatusResponse,
            ref TaskAwaiter<MemberCategories> memberCategoryAwaiter, ref MemberCategories memberCategory,
            ref string memberCategoryResponse,
            ref TaskAwaiter<UserRoles> userRoleAwaiter, ref UserRoles userRole, ref string userRoleResponse,
            ref TaskAwaiter<CanteenItems> canteenItemAwaiter, ref CanteenItems canteenItem,
            ref TaskAwaiter voidAwaiter, ref string canteenResponse, ref string walletText, ref string walletRequestText,
            ref Wallet wallet, ref string walletSaveResponse,
            ref TaskAwaiter<IntroduceeRegister> introduceeAwaiter, ref string introduceeResponse,
            ref TaskAwaiter<SaveWeaponHandoutHistoryResponse> weaponHandoutAwaiter, ref bzf handoutState,
            ref string handoutResponse, ref bzg forwardState, ref string forwardResponse, ref bzh thirdState,
            ref string thirdResponse,
            ref bzi fourthState, ref string fourthResponse, ref bzj fifthState, ref string fifthResponse,
            ref string sytarexResponse,
            ref TaskAwaiter<SytarexTypes> sytarexTypeAwaiter, ref string sytarexTypeResponse,
            ref TaskAwaiter<SytarexResults> sytarexResultAwaiter, ref string sytarexResultResponse,
            ref TaskAwaiter<SytarexCards> sytarexCardAwaiter, ref string sytarexCardResponse,
            ref TaskAwaiter<UserTagTypes> userTagTypeAwaiter,
            ref string userTagTypeResponse, ref TaskAwaiter<UserTags> userTagAwaiter, ref string userTagResponse,
            ref TaskAwaiter<Setting> settingAwaiter, ref Setting setting, ref string settingResponse,
            ref TaskAwaiter<UserSettings> userSettingsAwaiter,
            ref TaskAwaiter<PrinoVex.Models.PdfResult> pdfAwaiter,
            ref PrinoVex.Models.PdfResult pdfResult,
            ref long ticks, ref string reportResponse, ref string finalResponse, ref Exception innerException,
            ref Exception outerException, ref bzm machine)
        {
            state = 393;
        }

        /// <summary>
        /// Resumes after the weapon category task. It takes that task's result, reads the row guid
        /// and last change date from machine.wcw, builds the reply text, and chooses the next step
        /// by whether this engine is the hub processor. GetResult is only valid once the awaiter
        /// has completed, and it rethrows any exception the task ended with, so a failed task
        /// surfaces in this step before any of the fields below are set.
        /// </summary>
        private static void OnDeserializedUserDirectories(ref int state, ref int previousState, ref int attempt,
            Exception exception,
            ref int index, ref LiveSyncServer server, ref string message, ref int position, ref char separator,
            ref string text, ref string requestName, ref RequestLiveSyncClientConnect connectRequest,
            ref Exception caughtException, ref string response,
            ref TaskAwaiter<ShooterDataModel> shooterAwaiter, ref ShooterDataModel shooter, ref DateTime changeDate,
            ref string shooterResponse, ref TaskAwaiter<bool> boolAwaiter, ref string boolResponse,
            ref TaskAwaiter<Attendance> attendanceAwaiter, ref Attendance attendance, ref Guid rowGuid,
            ref string updateResponse,
            ref TaskAwaiter<WeaponCategory> weaponCategoryAwaiter, ref WeaponCategory weaponCategory,
            ref string weaponCategoryResponse,
            ref TaskAwaiter<Caliber> caliberAwaiter, ref Caliber caliber, ref string caliberResponse,
            ref TaskAwaiter<SaveWeaponResponse> saveWeaponAwaiter, ref SaveWeaponResponse saveWeaponResult,
            ref string saveWeaponResponse,
            ref TaskAwaiter<AmmunitionCategories> ammunitionCategoryAwaiter, ref AmmunitionCategories ammunitionCategory,
            ref string ammunitionCategoryResponse, ref TaskAwaiter<Ammunition> ammunitionAwaiter,
            ref Ammunition ammunition, ref string ammunitionResponse,
            ref TaskAwaiter<Target> targetAwaiter, ref Target target, ref string targetResponse,
            ref List<WalletTransactionHistory> walletTransactions,
            ref List<WalletTransactionHistory>.Enumerator walletTransactionEnumerator,
            ref WalletTransactionHistory walletTransaction, ref string walletResponse,
            ref SalesDataHistory salesHistory, ref string salesResponse,
            ref TaskAwaiter<AttendanceHistory> attendanceHistoryAwaiter, ref AttendanceHistory attendanceHistory,
            ref string attendanceHistoryResponse,
            ref TaskAwaiter<CaliberTypes> caliberTypeAwaiter, ref CaliberTypes caliberType, ref string caliberTypeResponse,
            ref TaskAwaiter<WeaponTypes> weaponTypeAwaiter, ref WeaponTypes weaponType, ref string weaponTypeResponse,
            ref TaskAwaiter<AttendanceStatusType> attendanceStatusAwaiter, ref AttendanceStatusType attendanceStatus,
            ref string attendanceStatusResponse,
            ref TaskAwaiter<MemberCategories> memberCategoryAwaiter, ref MemberCategories memberCategory,
            ref string memberCategoryResponse,
            ref TaskAwaiter<UserRoles> userRoleAwaiter, ref UserRoles userRole, ref string userRoleResponse,
            ref TaskAwaiter<CanteenItems> canteenItemAwaiter, ref CanteenItems canteenItem,
            ref TaskAwaiter voidAwaiter, ref string canteenResponse, ref string walletText, ref string walletRequestText,
            ref Wallet wallet, ref string walletSaveResponse,
            ref TaskAwaiter<IntroduceeRegister> introduceeAwaiter, ref string introduceeResponse,
            ref TaskAwaiter<SaveWeaponHandoutHistoryResponse> weaponHandoutAwaiter, ref bzf handoutState,
            ref string handoutResponse, ref bzg forwardState, ref string forwardResponse, ref bzh thirdState,
            ref string thirdResponse,
            ref bzi fourthState, ref string fourthResponse, ref bzj fifthState, ref string fifthResponse,
            ref string sytarexResponse,
            ref TaskAwaiter<SytarexTypes> sytarexTypeAwaiter, ref string sytarexTypeResponse,
            ref TaskAwaiter<SytarexResults> sytarexResultAwaiter, ref string sytarexResultResponse,
            ref TaskAwaiter<SytarexCards> sytarexCardAwaiter, ref string sytarexCardResponse,
            ref TaskAwaiter<UserTagTypes> userTagTypeAwaiter,
            ref string userTagTypeResponse, ref TaskAwaiter<UserTags> userTagAwaiter, ref string userTagResponse,
            ref TaskAwaiter<Setting> settingAwaiter, ref Setting setting, ref string settingResponse,
            ref TaskAwaiter<UserSettings> userSettingsAwaiter,
            ref TaskAwaiter<PrinoVex.Models.PdfResult> pdfAwaiter,
            ref PrinoVex.Models.PdfResult pdfResult,
            ref long ticks, ref string reportResponse, ref string finalResponse, ref Exception innerException,
            ref Exception outerException, ref bzm machine)
        {
            // The awaited category is stored in the shared weaponCategory local so that later
            // steps can read it after this method returns.
            var category = weaponCategoryAwaiter.GetResult();

            weaponCategory = category;

            // The guid and date in the message come from machine.wcw, not from the category object
            // the task returned.
            rowGuid = machine.wcw.RowGuid;

            changeDate = machine.wcw.LastChangeDate;

            // The yyyyMMdd format keeps only the calendar date as eight digits with no separators,
            // year then two-digit month then two-digit day; the time of day is dropped from the
            // message.
            var updateText = $"Succesfully updated / added: {rowGuid.ToString()} ( change date: {changeDate:yyyyMMdd})";

            updateResponse = updateText;

            // The hub check is read from App.Engine at this moment, so the same request can take a
            // different path on a hub processor than on any other engine.
            var hubOffset = App.Engine.IsHubProcessor ? 0 : 1;

            // Traced: on the hub processor hubOffset is 0, giving 0 * 1 + 183 = 183. On any other
            // engine it is 1, giving 1 * 1 + 183 = 184. The two roles therefore continue on
            // adjacent states.
            var nextState = hubOffset * 1 + 183;

            state = nextState;
        }

        /// <summary>
        /// Resumes after the PDF report task. It sends the report back as a canteen report response
        /// with the file given as Base64, then starts saving a LastStartupDate setting and picks
        /// state 388 or 386 depending on whether that save has already finished.
        /// </summary>
        private static void BaseFormattingOptionsReadKey(ref int state, ref int previousState, ref int attempt,
            Exception exception,
            ref int index, ref LiveSyncServer server, ref string message, ref int position, ref char separator,
            ref string text, ref string requestName, ref RequestLiveSyncClientConnect connectRequest,
            ref Exception caughtException, ref string response,
            ref TaskAwaiter<ShooterDataModel> shooterAwaiter, ref ShooterDataModel shooter, ref DateTime changeDate,
            ref string shooterResponse, ref TaskAwaiter<bool> boolAwaiter, ref string boolResponse,
            ref TaskAwaiter<Attendance> attendanceAwaiter, ref Attendance attendance, ref Guid rowGuid,
            ref string updateResponse,
            ref TaskAwaiter<WeaponCategory> weaponCategoryAwaiter, ref WeaponCategory weaponCategory,
            ref string weaponCategoryResponse,
            ref TaskAwaiter<Caliber> caliberAwaiter, ref Caliber caliber, ref string caliberResponse,
            ref TaskAwaiter<SaveWeaponResponse> saveWeaponAwaiter, ref SaveWeaponResponse saveWeaponResult,
            ref string saveWeaponResponse,
            ref TaskAwaiter<AmmunitionCategories> ammunitionCategoryAwaiter, ref AmmunitionCategories ammunitionCategory,
            ref string ammunitionCategoryResponse, ref TaskAwaiter<Ammunition> ammunitionAwaiter,
            ref Ammunition ammunition, ref string ammunitionResponse,
            ref TaskAwaiter<Target> targetAwaiter, ref Target target, ref string targetResponse,
            ref List<WalletTransactionHistory> walletTransactions,
            ref List<WalletTransactionHistory>.Enumerator walletTransactionEnumerator,
            ref WalletTransactionHistory walletTransaction, ref string walletResponse,
            ref SalesDataHistory salesHistory, ref string salesResponse,
            ref TaskAwaiter<AttendanceHistory> attendanceHistoryAwaiter, ref AttendanceHistory attendanceHistory,
            ref string attendanceHistoryResponse,
            ref TaskAwaiter<CaliberTypes> caliberTypeAwaiter, ref CaliberTypes caliberType, ref string caliberTypeResponse,
            ref TaskAwaiter<WeaponTypes> weaponTypeAwaiter, ref WeaponTypes weaponType, ref string weaponTypeResponse,
            ref TaskAwaiter<AttendanceStatusType> attendanceStatusAwaiter, ref AttendanceStatusType attendanceStatus,
            ref string attendanceStatusResponse,
            ref TaskAwaiter<MemberCategories> memberCategoryAwaiter, ref MemberCategories memberCategory,
            ref string memberCategoryResponse,
            ref TaskAwaiter<UserRoles> userRoleAwaiter, ref UserRoles userRole, ref string userRoleResponse,
            ref TaskAwaiter<CanteenItems> canteenItemAwaiter, ref CanteenItems canteenItem,
            ref TaskAwaiter voidAwaiter, ref string canteenResponse, ref string walletText, ref string walletRequestText,
            ref Wallet wallet, ref string walletSaveResponse,
            ref TaskAwaiter<IntroduceeRegister> introduceeAwaiter, ref string introduceeResponse,
            ref TaskAwaiter<SaveWeaponHandoutHistoryResponse> weaponHandoutAwaiter, ref bzf handoutState,
            ref string handoutResponse, ref bzg forwardState, ref string forwardResponse, ref bzh thirdState,
            ref string thirdResponse,
            ref bzi fourthState, ref string fourthResponse, ref bzj fifthState, ref string fifthResponse,
            ref string sytarexResponse,
            ref TaskAwaiter<SytarexTypes> sytarexTypeAwaiter, ref string sytarexTypeResponse,
            ref TaskAwaiter<SytarexResults> sytarexResultAwaiter, ref string sytarexResultResponse,
            ref TaskAwaiter<SytarexCards> sytarexCardAwaiter, ref string sytarexCardResponse,
            ref TaskAwaiter<UserTagTypes> userTagTypeAwaiter,
            ref string userTagTypeResponse, ref TaskAwaiter<UserTags> userTagAwaiter, ref string userTagResponse,
            ref TaskAwaiter<Setting> settingAwaiter, ref Setting setting, ref string settingResponse,
            ref TaskAwaiter<UserSettings> userSettingsAwaiter,
            ref TaskAwaiter<PrinoVex.Models.PdfResult> pdfAwaiter,
            ref PrinoVex.Models.PdfResult pdfResult,
            ref long ticks, ref string reportResponse, ref string finalResponse, ref Exception innerException,
            ref Exception outerException, ref bzm machine)
        {
            // GetResult rethrows if the PDF task failed. In that case this step sends no reply and
            // the setting save below is never started.
            var result = pdfAwaiter.GetResult();

            pdfResult = result;

            // The reply nests JSON: GetCanteenReportResponse is serialized to a string that
            // becomes Data, and the envelope is serialized again, so a receiver has to parse twice
            // to reach PdfReport. The flags are fixed here to canteen true and manager false. The
            // Base64 text is built from pdfResult.FileFolderPath while the object is initialised,
            // so a null pdfResult throws before Send is reached.
            server.Send(JsonConvert.SerializeObject(
                    new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = $"Response_{machine.wcr.Request}",
                        Data = JsonConvert.SerializeObject(
                            new GetCanteenReportResponse
                            {
                                IsCanteen = true,
                                IsCanteenManager = false,
                                PdfReport = ConversionHelper.FilePathToBase64(pdfResult.FileFolderPath),
                                Message = "Success",
                                IsCompleted = true
                            })
                    }),
                $"Response_{machine.wcr.Request}");

            // The setting is saved only after the report reply has been handed to Send. A delay or
            // failure in the save therefore cannot hold back or change that reply.
            var database = App.Engine.Database;

            // Only Key is set in the initializer; Value is filled in below from the ticks local so
            // that the same number is also kept in the shared state.
            var startupSetting = new Setting
            {
                Key = "LastStartupDate"
            };

            // DateTime.MinValue.Ticks is 0, so the stored Value becomes the string "0".
            var minTicks = DateTime.MinValue.Ticks;

            ticks = minTicks;

            startupSetting.Value = ticks.ToString();

            // The awaiter is taken right away, but the save may already be finished by the time
            // IsCompleted is checked below.
            var saveAwaiter = database.SaveSetting(startupSetting, false).GetAwaiter();

            settingAwaiter = saveAwaiter;

            // If the save task has already completed, the machine goes straight on to 388.
            // Otherwise it goes to 386. Either way settingAwaiter stays in the shared locals, so a
            // later step can call GetResult on it.
            state = settingAwaiter.IsCompleted ? 388 : 386;
        }
    }
}
