/*
 * Defines the callback signatures of LiveSyncServer: every delegate takes the sending server as
 * its first argument and one payload as its second, so a handler can tell which server raised an
 * update and what changed.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using NetMQ;
using NetMQ.Sockets;
using System.Net.Sockets;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    public delegate void UpdateSytarexTypesHandler(LiveSyncServer source, SytarexTypes sytarexType);
    public delegate void UpdateSytarexResultsHandler(LiveSyncServer source, SytarexResults sytarexResults);
    public delegate void UpdateSytarexCardsHandler(LiveSyncServer source, SytarexCards sytarexCards);
    public delegate void UpdateUserTagTypeHandler(LiveSyncServer source, UserTagTypes userTagType);
    public delegate void UpdateUserTagHandler(LiveSyncServer source, UserTags userTag);
    public delegate void UpdateUserSettingsHandler(LiveSyncServer source, UserSettings userSettings);
    /// <summary>
    /// The payload type is written fully qualified so it binds to the Communication.Models type.
    /// </summary>
    public delegate void UpdateGunCageDisplayAlertMesssageHandler(LiveSyncServer source, PrinoVex.Communication.Models.DisplayAlertMessage displayAlertMessage);
    /// <summary>
    /// Carries the whole basket as a list of receipt items, not a single item.
    /// </summary>
    public delegate void UpdateGunCageDisplayShoppingBasketHandler(LiveSyncServer source, List<ReceiptItem> receiptItems);
    public delegate void UpdateGunCageDisplayMolliePaymentHandler(LiveSyncServer source, PrinoVex.Communication.Models.MolliePaymentUpdate molliePaymentUpdate);
    /// <summary>
    /// This and the next delegate pass only a row Guid rather than the record itself.
    /// </summary>
    public delegate void UpdateGunCageDisplayMemberDataHandler(LiveSyncServer source, Guid rowGuid);
    public delegate void UpdateGunCageDisplayWeaponDataHandler(LiveSyncServer source, Guid rowGuid);
    public delegate void AttendanceDataChangedHandler(LiveSyncServer source, Attendance attendance);
    /// <summary>
    /// Identifies the member by integer ID, unlike the Guid used by the display updates above.
    /// </summary>
    public delegate void MemberDataChangedHandler(LiveSyncServer source, int memberID);
    public delegate void CCDTASHandler(LiveSyncServer source, ClientServerRequest args);
    public delegate void SaveSettingHandler(LiveSyncServer source, Setting setting);
}
