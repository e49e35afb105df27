using System.Text.Json;
using PrinoVex.Database.Business;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.CustomMessages;
using Syncfusion.Maui.Popup;
using PrinoVex.CustomPopups;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Every Send method below opens with the same handshake. It sends a positive response
        /// tagged with the method's receiver message and waits for the client's answer; a negative
        /// answer skips that table entirely. The receiver message strings must match what the
        /// client expects for each table.
        /// </summary>
        public DeltaSyncClient()
        {
        }

        #region Send to client

        /// <summary>
        /// Send to client all Attendance after 'lastUpdateDate' as a package<br/>
        /// Also send a list of wallettransactionhistoryrecords for references to other tables
        /// </summary>
        /// <param name="lastUpdateDate">The last date from which to send update data</param>
        internal async Task SendAttendance(DateTime lastUpdateDate)
        {
            string receiverMessage = "SendAttendance";
            // This is the handshake: the positive response announces the table, and the client's
            // reply decides whether anything follows. Reordering these two calls leaves the client
            // waiting on a different message.
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // Select all newer actual Attendances
            List<Attendance> newerAttendances = await this.sqliteConnection.GetNewerTableAttendances(lastUpdateDate);

            // Attendance is sent before the wallet transaction history, the reverse of the
            // related-records-first order used elsewhere in this class. The client has to accept
            // attendance whose wallet references arrive in the next package.
            await this.SendListToDeltaClient<Attendance>(newerAttendances, receiverMessage);

            // Now also send all WalletTransactionHistory records
            await this.SendWalletTransactionHistory(lastUpdateDate);
        }

        /// <summary>
        /// Send all calibers since the last client Update
        /// </summary>
        /// <param name="lastUpdateDate">The last syncDate of the client</param>
        internal async Task SendCalibers(DateTime lastUpdateDate)
        {
            // Calibers are sent one per package, unlike caliber types and most other tables, which
            // go out as a single list.
            string receiverMessage = "SendCalibers";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // The list is declared nullable but is enumerated without a check, so a null result
            // from the query ends in an exception at the foreach.
            List<Caliber>? calibers = await this.sqliteConnection.GetNewerTableCalibers(lastUpdateDate);

            // A caliber list with no entries sends nothing after the handshake, because every
            // package is produced inside the loop. Each caliber becomes its own one-element
            // package.
            foreach (Caliber caliber in calibers)
            {
                List<Caliber> Calibers = new List<Caliber>() { caliber };
                await this.SendListToDeltaClient<Caliber>(Calibers, receiverMessage);
            }
        }

        /// <summary>
        /// Send all CaliberTypes since the last client Update
        /// </summary>
        /// <param name="lastUpdateDate">The last syncDate of the client</param>
        internal async Task SendCaliberTypes(DateTime lastUpdateDate)
        {
            string receiverMessage = "SendCaliberTypes";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // The comparison against lastUpdateDate is done by the query method. An empty result
            // still completes the handshake and then hands an empty list to SendListToDeltaClient.
            List<CaliberTypes> caliberTypes = await this.sqliteConnection.GetNewerTableCaliberTypes(lastUpdateDate);

            await this.SendListToDeltaClient<CaliberTypes>(caliberTypes, receiverMessage);
        }

        /// <summary>
        /// Send all AmmunitionCategories since the last client Update
        /// </summary>
        /// <param name="lastUpdateDate">The last syncDate of the client</param>
        internal async Task SendAmmunitionCategories(DateTime lastUpdateDate)
        {
            string receiverMessage = "SendAmmunitionCategories";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            List<AmmunitionCategories> ammunitionCategories = await this.sqliteConnection.GetNewerTableAmmunitionCategories(lastUpdateDate);

            await this.SendListToDeltaClient<AmmunitionCategories>(ammunitionCategories, receiverMessage);
        }

        /// <summary>
        /// Send all Ammunition since the last client Update<br/>
        /// First send:
        /// 1. a list of WalletTransactionHistory
        /// Then for each ammunition:
        /// 2. a list of CaliberTypes for references
        /// 3. a list of UserSettings for references
        /// 4. a list of AmmunitionCategories for references
        /// </summary>
        /// <param name="lastUpdateDate">The last syncDate of the client</param>
        internal async Task SendAmmunition(DateTime lastUpdateDate)
        {
            // The wallet transaction history is sent once before the loop. Everything else that
            // ammunition refers to is sent again for each ammunition record inside the loop.
            string receiverMessage = "SendAmmunition";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // Note: this is the variable containing the update records
            List<Ammunition> ammunitions = await this.sqliteConnection.GetNewerTableAmmunition(lastUpdateDate);

            // Send 'navigationproperties' and 'references'
            await this.SendWalletTransactionHistory(lastUpdateDate); // navigationpropertiy


            // Now send by foreach ammunition
            foreach (Ammunition ammunition in ammunitions)
            {
                // Send first send records that Client doesn't have
                await this.SendCaliberTypes(lastUpdateDate); // navigationpropertiy
                // The reference packages are resent for every ammunition record, with the same
                // lastUpdateDate each time. With three changed ammunition records the client gets
                // three rounds of caliber types, user settings and ammunition categories.
                await this.SendUserSettings(lastUpdateDate); // navigationpropertiy
                await this.SendAmmunitionCategories(lastUpdateDate); // navigationpropertiy

                // Each ammunition record is wrapped in a one-element list, so it arrives right
                // after its own reference packages.
                List<Ammunition> tempAmmos = new List<Ammunition>() { ammunition };
                await this.SendListToDeltaClient<Ammunition>(tempAmmos, receiverMessage);
            }
        }


        /// <summary>
        /// Send all history<br/>
        /// It sends:
        /// - 1st all history packages<br/>
        /// - after each package it also sends some:
        ///   - navigation and reference property records
        /// </summary>
        /// <param name="lastUpdateDate">The last date from which to send update data</param>
        internal async Task SendAllHistoryRecords(DateTime lastUpdateDate)
        {
            // Each history type is sent through WrapperPackageReferenceAndNavigation with this
            // same receiver message. The order is wallet transactions, then sales data, then
            // attendance history.
            string receiverMessage = "SendAllHistoryRecords";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // Send separate packages for each type of history records

            ///////////////////
            /// WalletTransactionHistory
            await this.WrapperPackageReferenceAndNavigation(receiverMessage, lastUpdateDate, t => this.SendWalletTransactionHistory(t));


            ///////////////////
            /// SalesDataHistory
            await this.WrapperPackageReferenceAndNavigation(receiverMessage, lastUpdateDate,t => this.SendSalesDataHistory(t));


            ///////////////////
            /// AttendanceHistory
            await this.WrapperPackageReferenceAndNavigation(receiverMessage, lastUpdateDate,t => this.SendAttendanceHistory(t));
        }

        /// <summary>
        /// Send all Members that were changed after lastUpdateDate<br/>
        /// Note: the deltaclient is requesting the data (it's not pushed by the backend). So the lastUpdateDate != lastupdateDate for the backend
        /// </summary>
        /// <param name="lastUpdateDate">The last syncDate for which it needs Members to update</param>
        internal async Task SendMember(DateTime lastUpdateDate)
        {
            // Members are requested by the client, so lastUpdateDate is the client's own last sync
            // date and not the backend's. Many other Send methods call this one for references,
            // and each call repeats its handshake.
            string receiverMessage = "SendMember";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // Select all newer actual Members
            List<Members> newerMembers = await this.sqliteConnection.GetNewerTableMembers(lastUpdateDate);

            await this.SendListToDeltaClient<Members>(newerMembers, receiverMessage);
        }

        /// <summary>
        /// Send all MemberCategories that were changed after 'lastUpdateDate'
        /// </summary>
        /// <param name="lastUpdateDate">The last syncDate for which it needs MemberCategories to update</param>
        internal async Task SendMemberCategories(DateTime lastUpdateDate)
        {
            string receiverMessage = "SendMemberCategories";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // Select all newer actual MemberCategories
            List<MemberCategories> newerMemberCategories = await this.sqliteConnection.GetNewerTableMemberCategories(lastUpdateDate);

            await this.SendListToDeltaClient<MemberCategories>(newerMemberCategories, receiverMessage);
        }

        /// <summary>
        /// Send all target to Client after client requests updates
        /// </summary>
        /// <param name="lastUpdateDate">The last syncDate for which it needs Targets to update</param>
        internal async Task SendTarget(DateTime lastUpdateDate)
        {
            string receiverMessage = "SendTarget";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // Select all newer actual Targets
            List<Target> newerTargets = await this.sqliteConnection.GetNewerTableTargets(lastUpdateDate);

            await this.SendListToDeltaClient<Target>(newerTargets, receiverMessage);
        }

        /// <summary>
        /// Send all UserRoles to client after client requests updates
        /// </summary>
        /// <param name="lastUpdateDate">The last syncDate for which it needs UserRoles to update</param>
        internal async Task SendUserRole(DateTime lastUpdateDate)
        {
            string receiverMessage = "SendUserRole";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // Select all newer actual UserRoles
            List<UserRoles> newerUserRoles = await this.sqliteConnection.GetNewerTableUsersRoles(lastUpdateDate);

            await this.SendListToDeltaClient<UserRoles>(newerUserRoles, receiverMessage);
        }

        /// <summary>
        /// Send all WeaponsCategory to Client after Client requests updates
        /// </summary>
        /// <param name="lastUpdateDate">The last syncDate for which it needs WeaponsCategory to update</param>
        internal async Task SendWeaponsCategory(DateTime lastUpdateDate)
        {
            string receiverMessage = "SendWeaponsCategory";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // Select all newer actual WeaponCategory
            List<WeaponCategory> newerWeaponCategories = await this.sqliteConnection.GetNewerTableWeaponCategory(lastUpdateDate);

            await this.SendListToDeltaClient<WeaponCategory>(newerWeaponCategories, receiverMessage);
        }

        /// <summary>
        /// Send all WeaponTypes to Client after Client requests updates
        /// </summary>
        /// <param name="lastUpdateDate">The last syncDate for which it needs WeaponTypes to update</param>
        internal async Task SendWeaponTypes(DateTime lastUpdateDate)
        {
            string receiverMessage = "SendWeaponTypes";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // Select all newer actual WeaponTypes
            List<WeaponTypes> newerWeaponTypes = await this.sqliteConnection.GetNewerTableWeaponTypes(lastUpdateDate);

            await this.SendListToDeltaClient<WeaponTypes>(newerWeaponTypes, receiverMessage);
        }

        /// <summary>
        /// Send all UserTagTypes to Client after Client requests updates
        /// </summary>
        /// <param name="lastUpdateDate">The last syncDate for which it needs UserTagTypes to update</param>
        internal async Task SendUserTagTypes(DateTime lastUpdateDate)
        {
            string receiverMessage = "SendUserTagTypes";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // Select all newer actual UserTagTypes
            List<UserTagTypes> newerUserTagTypes = await this.sqliteConnection.GetNewerTableUserTagTypes(lastUpdateDate);

            await this.SendListToDeltaClient<UserTagTypes>(newerUserTagTypes, receiverMessage);
        }

        /// <summary>
        /// Send all UserTags that were changed after 'lastUpdateDate' to Client
        /// </summary>
        /// <param name="lastUpdateDate">The last syncDate for which it needs UserTags to update</param>
        internal async Task SendUserTags(DateTime lastUpdateDate)
        {
            string receiverMessage = "SendUserTags";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // Select all newer actual UserTags
            List<UserTags> newerUserTags = await this.sqliteConnection.GetNewerUserTags(lastUpdateDate);

            await this.SendListToDeltaClient<UserTags>(newerUserTags, receiverMessage);
        }

        /// <summary>
        /// Send all Weapons since the last client Update<br/>
        /// It sends also all 'navigationproperties':
        /// 1. WalletTransactionHistory
        /// 2. Ammunition
        /// 3. CaliberTypes
        /// 4. UserSettings
        /// 5. SalesDataHistory
        /// 6. WeaponsCategory
        /// 7. WeaponTypes
        /// 8. MemberCategories
        /// 9. Members
        /// </summary>
        /// <param name="lastUpdateDate">The last date for which data should be send</param>
        internal async Task SendWeapons(DateTime lastUpdateDate)
        {
            // Besides the handshake pair this method sends the receiver message once more with
            // SendMessage, so the client has to consume one extra message before the wallet and
            // ammunition packages arrive.
            string receiverMessage = "SendWeapons";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // Note: this is the variable containing the update records
            List<Weapons> weapons = await this.sqliteConnection.GetNewerTableWeapons(lastUpdateDate);

            // Send 'navigationproperties' and 'references'
            this.SendMessage(receiverMessage);
            await this.SendWalletTransactionHistory(lastUpdateDate); // navigationpropertiy
            // SendAmmunition runs its own handshake and then, per ammunition record, resends
            // caliber types, user settings and ammunition categories. The cost of this step
            // therefore grows with the number of changed ammunition records.
            await this.SendAmmunition(lastUpdateDate); // navigationpropertiy



            // Now send by foreach weapon
            foreach (Weapons weapon in weapons)
            {
                // Send first send records that Client doesn't have
                this.SendPositiveResponseToReceiver(receiverMessage);

                await this.SendCaliberTypes(lastUpdateDate); // navigationpropertiy
                await this.SendUserSettings(lastUpdateDate); // navigationpropertiy

                // Check if it should send more things
                bool hasToSend = await this.IsPositiveResponse(receiverMessage);
                // A negative response follows every per-weapon check, whether or not hasToSend is
                // true. Moving it, or making it conditional, desynchronises the message pairs the
                // client expects.
                this.SendNegativeResponseToReceiver(receiverMessage);

                // Sales history, weapon categories, weapon types, member categories and members
                // are only resent when the client asked for more. Otherwise the weapon itself is
                // sent straight after the caliber types and user settings.
                if (hasToSend)
                {
                    await this.SendSalesDataHistory(lastUpdateDate); // navigationpropertiy
                    await this.SendWeaponsCategory(lastUpdateDate); // navigationpropertiy
                    await this.SendWeaponTypes(lastUpdateDate); // navigationpropertiy
                    await this.SendMemberCategories(lastUpdateDate); // navigationpropertiy
                    await this.SendMember(lastUpdateDate); // navigationpropertiy
                }
                // Ask for positiveConfirmation
                this.SendPositiveResponseToReceiver(receiverMessage);

                // Each weapon goes out as a one-element list, so the client receives one package
                // per weapon. Each package comes after the reference packages sent for it in the
                // same loop pass.
                List<Weapons> tempWeapons = new List<Weapons>() { weapon };
                await this.SendListToDeltaClient<Weapons>(tempWeapons, receiverMessage);
            }
        }

        /// <summary>
        /// Send all Canteen items to client
        /// </summary>
        /// <param name="lastUpdateDate">The last date from which to send update data</param>
        internal async Task SendCanteenItems(DateTime lastUpdateDate)
        {
            string receiverMessage = "SendCanteenItems";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // Note: this is the variable containing the update records
            List<CanteenItems> canteenItems = await this.sqliteConnection.GetNewerTableCanteenItems(lastUpdateDate);

            await this.SendListToDeltaClient<CanteenItems>(canteenItems, receiverMessage);
        }

        /// <summary>
        /// Send all WeaponsHandoutHistory to client
        /// </summary>
        /// <param name="lastUpdateDate">The last date from which to send update data</param>
        internal async Task SendWeaponsHandoutHistory(DateTime lastUpdateDate)
        {
            string receiverMessage = "SendWeaponsHandoutHistory";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // Note: this is the variable containing the update records
            List<WeaponsHandoutHistory> weaponsHandoutHistory = await this.sqliteConnection.GetNewerTableWeaponsHandoutHistory(lastUpdateDate);

            // First send 'navigation and reference properties'
            await this.SendMember(lastUpdateDate);
            // SendWeapons itself sends members, ammunition and their references again. So with
            // this call the client receives members twice before the handout history.
            await this.SendWeapons(lastUpdateDate);

            // The handout history is sent last, after the members and weapons it refers to, so the
            // client already holds those rows when it stores the history.
            await this.SendListToDeltaClient<WeaponsHandoutHistory>(weaponsHandoutHistory, receiverMessage);
        }

        /// <summary>
        /// Send all IntroduceeRegister records to client
        /// </summary>
        /// <param name="lastUpdateDate">The last date from which to send update data</param>
        internal async Task SendIntroduceeRegister(DateTime lastUpdateDate)
        {
            string receiverMessage = "SendIntroduceeRegister";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // Note: this is the variable containing the update records
            List<IntroduceeRegister> introduceeRegisters = await this.sqliteConnection.GetNewerTableIntroduceeRegister(lastUpdateDate);

            await this.SendListToDeltaClient<IntroduceeRegister>(introduceeRegisters, receiverMessage);
        }

        /// <summary>
        /// Send all SytarexTypes to Client after Client requests updates
        /// </summary>
        /// <param name="lastUpdateDate">The last syncDate for which it needs SytarexTypes to update</param>
        internal async Task SendSytarexTypes(DateTime lastUpdateDate)
        {
            string receiverMessage = "SendSytarexTypes";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // Select all newer actual SytarexTypes
            List<SytarexTypes> newerSytarexTypes = await this.sqliteConnection.GetNewerTableSytarexTypes(lastUpdateDate);

            await this.SendListToDeltaClient<SytarexTypes>(newerSytarexTypes, receiverMessage);
        }

        /// <summary>
        /// Send all SytarexCards to Client after Client requests updates
        /// </summary>
        /// <param name="lastUpdateDate">The last syncDate for which it needs SytarexCards to update</param>
        internal async Task SendSytarexCards(DateTime lastUpdateDate)
        {
            string receiverMessage = "SendSytarexCards";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // First send our all navigationProperty records
            await this.SendMember(lastUpdateDate); // navigationproperty
            // Members and card types go out before the cards themselves, so the references in each
            // card can be resolved on the client.
            await this.SendSytarexTypes(lastUpdateDate); // navigationproperty

            // Select all newer actual SytarexCards
            List<SytarexCards> newerSytarexCards = await this.sqliteConnection.GetNewerTableSytarexCards(lastUpdateDate);

            await this.SendListToDeltaClient<SytarexCards>(newerSytarexCards, receiverMessage);
        }

        /// <summary>
        /// Send all SytarexResults to Client after Client requests updates
        /// </summary>
        /// <param name="lastUpdateDate">The last syncDate for which it needs SytarexResults to update</param>
        internal async Task SendSytarexResults(DateTime lastUpdateDate)
        {
            string receiverMessage = "SendSytarexResults";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // First send all navigationPropery and reference properties
            await this.SendMember(lastUpdateDate); // navigationproperty
            // Members and card types go out before the results, so each result's references exist
            // on the client when it arrives.
            await this.SendSytarexTypes(lastUpdateDate); // referenceproperty

            // Select all newer actual SytarexResults
            List<SytarexResults> newerSytarexResults = await this.sqliteConnection.GetNewerTableSytarexResults(lastUpdateDate);

            await this.SendListToDeltaClient<SytarexResults>(newerSytarexResults, receiverMessage);
        }

        /// <summary>
        /// Send all Settings
        /// </summary>
        /// <param name="lastUpdateDate">The last date from which to send update data</param>
        internal async Task SendSettings(DateTime lastUpdateDate)
        {
            string receiverMessage = "SendSettings";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // Select all newer actual Settings
            List<Setting> newerSettings = await this.sqliteConnection.GetNewerTableSetting(lastUpdateDate);

            await this.SendListToDeltaClient<Setting>(newerSettings, receiverMessage);
        }

        /// <summary>
        /// Send all UserSettings after 'lastUpdateDate' to Client after client requests updated records
        /// </summary>
        /// <param name="lastUpdateDate">The last date from which to send update data</param>
        internal async Task SendUserSettings(DateTime lastUpdateDate)
        {
            // This method is called from inside the ammunition and weapon loops as well as on its
            // own, so the client may be asked about user settings many times in one sync.
            string receiverMessage = "SendUserSettings";
            this.SendPositiveResponseToReceiver(receiverMessage);
            if (!await this.IsPositiveResponse(receiverMessage))
                return;

            // Select all newer actual UserSettings
            List<UserSettings> newerUserSettings = await this.sqliteConnection.GetNewerTableUserSettings(lastUpdateDate);

            await this.SendListToDeltaClient<UserSettings>(newerUserSettings, receiverMessage);
        }

        #endregion
    }
}
