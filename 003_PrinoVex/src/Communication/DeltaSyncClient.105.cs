/*
 * Reads tablet records back from the local database through _Database and writes each one again
 * with that table's save method. Several loaders skip or change rows whose ids are in a list the
 * caller passes in. DownloadTablesOneByOne uses the stored user settings to pick a path. If no
 * login has been recorded, it only builds a request with preset flags. Otherwise it compares
 * server member change dates, downloads admin changes, hides ammunition, resets member limits,
 * downloads caliber types before ammunition, and then either uploads ammunition or only records
 * the server member in SyncWithServerSubAdmins.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using System.Reflection;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Re-saves every ammunition row read with GetAmmunition(false). Rows whose id is in
        /// IdsNotToUpdateOnTablet are saved as read. Every other row is saved as a new Ammunition
        /// that copies only the properties listed below, so any property left out keeps its default
        /// value.
        /// </summary>
        private async Task LoadAmmunitions(List<int> IdsNotToUpdateOnTablet)
        {
            List<Ammunition> onTabletAmmunitions = await _Database.GetAmmunition(false);

            foreach (Ammunition Ammunition in onTabletAmmunitions)
            {
                // If target does not contain any new information so we want to be sure that we don't remove inkoopsprijs if the user is not admin
                var ammunitionToSave = Ammunition;

                // An id in the list keeps the original object, so all of its fields survive the
                // save. For example, with list [5], ammunition 5 is saved unchanged and ammunition
                // 6 is saved as the reduced copy.
                if (!IdsNotToUpdateOnTablet.Contains(Ammunition.AmmunitionId))
                {
                    ammunitionToSave = new()
                    {
                        AmmunitionId = Ammunition.AmmunitionId,
                        DeletedDate = Ammunition.DeletedDate,
                        DeletedBy = Ammunition.DeletedBy,
                        CreatedDate = Ammunition.CreatedDate,
                        ModifiedDate = Ammunition.ModifiedDate,
                        Definition = Ammunition.Definition,
                        Caliber = Ammunition.Caliber,
                        CreatedBy = Ammunition.CreatedBy,
                        ModifiedBy = Ammunition.ModifiedBy,
                        AmmunitionCategory = Ammunition.AmmunitionCategory,
                        SumKogelsTotaal = Ammunition.SumKogelsTotaal,
                        SumKostenTotaal = Ammunition.SumKostenTotaal,
                    };
                }
                // Runs for every row, whichever branch chose ammunitionToSave, so no row read here
                // is skipped.
                await _Database.SaveAmmunition(ammunitionToSave);

            }
        }

        /// <summary>
        /// Works out what the server should be asked to update. It runs the delta download steps
        /// only when the settings hold a recorded login date.
        /// </summary>
        private async Task DownloadTablesOneByOne(
                    ServerDetails? sd,
                    DateTime minDate,
                    CancellationToken cancellationToken)
        {

            // Looks up settings by the current username first. If there are none, it tries the
            // device id, and it throws when neither lookup finds settings, so later steps always
            // have a settings object.
            UserSettings? settings = await _Database.GetUserSettings(this.Username);
            if (settings == null)
            {
                settings = await _Database.GetUserSettings(_Database.IPadID);
                if (settings == null)
                {
                    throw new Exception("Could not find user settings");
                }
            }
            // LastLoginDate decides the path below. DateTime.MinValue means no login has been
            // recorded yet.
            DateTime minDateLogin = settings.LastLoginDate;

            var remark = this.TestGetRemark;


            //#############################################
            //Lets see if user should sync all ammunition ammunitions
            //############################################
            var whatToSend = new Request_WhatToUpdateOnServer();

            // On that first-login path, the request gets eight true flags followed by five false
            // ones, and none of the download steps in the else branch run.
            if (minDateLogin == DateTime.MinValue)
            {
                whatToSend = new Request_WhatToUpdateOnServer(true, true, true, true, true, true, true, true, false, false, false, false, false);
            }
            else
            {


                // Server-side change information per member, used to pick members without local
                // data and to build the supervision list further down.
                List<MemberChangedDateResponse> memberChangeDate = await GetMemberChangeDate();

                var onServerAdmin = new Member();
                // The tablet's own member record is looked up by the device id. It is used below
                // only when no server details are given.
                var onTabletAdmin = await _Database.GetMember(_Database.IPadID);
                if (sd != null)
                {
                    // Without server details, onServerAdmin stays a fresh Member, so its
                    // ManageAmmunition keeps the default value when it is checked further down.
                    onServerAdmin = await GetMember(sd.MemberId);
                }

                // Computed from the same change dates that feed the filters below.
                var serverMoreNew = IsServerMoreNew(memberChangeDate);
                var IdsInTablet = await _Database.GetMemberIds();

                // The flag stays false unless the stored settings report new basic data on the
                // tablet.
                var tabletHasNewDataInBasis = false;
                if (settings != null)
                {
                    tabletHasNewDataInBasis = settings.TabletHasNewDataInBasis;
                    if (tabletHasNewDataInBasis && sd != null)
                    {
                        // Handles the members whose tablet data is older for this server member.
                        // The flag is then cleared, so the next run does not repeat this step.
                        await ForMembersWhereTabletHasOlderData(sd.MemberId);
                        await _Database.SetTabletHasNewDataInBasis(settings.UserSettingId, false);
                    }
                }
                // Picks the members that are writable, have no weapon or ammunition clear pending,
                // have ammunition changes, and whose id is not yet stored on the tablet.
                IEnumerable<MemberChangedDateResponse> membersNotOnTablet = memberChangeDate.Where(mrc =>
                          mrc.Readonly == false &&
                          mrc.ActivateClearWeapon == false &&
                          mrc.ActivateClearAmmunition == false &&
                          mrc.ChangedAmmunition == true &&
                          !IdsInTablet.Contains(mrc.MemberId));

                // Downloads admin changes for only those members, passing along the remark taken
                // from TestGetRemark.
                var adminHasNewAmmunition = await DownloadAdminChanges(remark, membersNotOnTablet);

                ////#######################
                ////Vul de ARR met alle sportschutters
                ////#######################

                await _Database.ExecuteRaw("UPDATE Ammunition SET DeletedDate='1900-01-01'");  // hide values

                // Starts empty, so without server details every filter below yields nothing and
                // arrADTake stays empty.
                var lBmd = new List<BasicMemberDetails>();

                // sd is checked here as it is elsewhere in this method.
                // This line runs only on the delta path, after a login has been recorded.
                if (sd != null)
                    lBmd = await GetBasicMemberDetails(sd.MemberId, Json_BMD);

                //Hieronder controle zijn de members alleen weergegeven voor de ondersteuning
                var arrAD = lBmd.Where(bmd => bmd.DeletedDate == DateTime.MinValue);

                // Keeps only non-deleted details with ManageAmmunition set. The second clause
                // requires the same flag, so it adds no further rows.
                var arrAD_ManageAmmunitionOrManageWeaponsOrManageMemberAndManageAmmunition = arrAD
                    .Where(bmd => bmd.ManageAmmunition == true ||
                                (bmd.ManageAmmunition == true && bmd.ManageMembers == true));

                //Soms zijn er gebruikers die een limit hebben en dan later weer weggehaald zijn, die mogen nooit ophalen
                var arrAD_ManageAmmunitionOrManageWeaponsOrManageMemberAndManageAmmunition_WithOrWithoutLimitBalance = arrAD_ManageAmmunitionOrManageWeaponsOrManageMemberAndManageAmmunition
                        .Where(bmd =>
                        (
                            bmd.AmmunitionLimit.HasValue == false ||
                            (bmd.AmmunitionLimit.HasValue == true && bmd.AmmunitionLimit.Value > 0)
                         || (bmd.ManageAmmunition == true && bmd.ManageMembers == true)
                        ));


                // Stays false without server details. Otherwise it asks whether the tablet holds
                // newer data for this user and member.
                var admTabletHasNewerInfoThanServer = false;
                if (sd != null)
                    admTabletHasNewerInfoThanServer = await TabletHasNewerData(this.Username, sd.MemberId);

                // Collects the member ids passed to UpdateLimits. It stays empty unless one of the
                // conditions below holds.
                List<int> arrADTake = new List<int>();
                //Tot en met versie 3.1.2 kon de ondersteuning niet worden gewijzigd.
                if (minDateLogin == DateTime.MinValue || tabletHasNewDataInBasis || sd == null ||
                    IsServerMemberMissingOnTablet(membersNotOnTablet, sd.MemberId) || admTabletHasNewerInfoThanServer) //Dan wijk het af van het warme bad
                {
                    // Takes every filtered member except the server member itself. For example, if
                    // sd.MemberId is 7 and the filtered ids are 3, 7 and 9, arrADTake becomes [3,
                    // 9].
                    foreach (BasicMemberDetails member in arrAD_ManageAmmunitionOrManageWeaponsOrManageMemberAndManageAmmunition_WithOrWithoutLimitBalance)
                    {
                        // When sd is null, the id compared against is 0, so only a member with id
                        // 0 would be excluded.
                        if (member != null && member.MemberId != (sd == null ? 0 : sd.MemberId))
                        {
                            arrADTake.Add(member.MemberId);
                        }
                    }
                }
                //#######################
                //Zet evt ondersteuningen op 0, nu bezig met gehele site
                //#######################
                await _Database.UpdateLimits(_Database.IPadID, arrADTake);

                //#########################
                //Schrijf alles weg
                //#########################

                //We moeten eerst de kalibers opslaan omdat anders ammunition niet opgeslagen wordt.
                // Because of Ammunition and Weapon a foreign key in the database it should execute before the ammunition and the weapon table.
                await DownloadCaliberTypes();


                //Nu kan het weer
                await DownloadAmmunition(remark);


                //We kijken met welke members je mag synchronizen wat betreft munitie.
                var realOrSub = memberChangeDate.Where(x =>
                    arrAD_ManageAmmunitionOrManageWeaponsOrManageMemberAndManageAmmunition.Any(ys => ys.MemberId == x.MemberId)
                    || (x.MemberId == 0 && (onServerAdmin != null && onServerAdmin.ManageAmmunition ))).Select(member => member.MemberId);

                // realOrSub holds the change-date ids of members who manage ammunition. It also
                // holds id 0 when the server admin has ManageAmmunition set. A non-empty result
                // leads to supervision, new balances and an ammunition upload.
                if (realOrSub.Any())
                {
                    // The ids chosen above are stored on the request as the members whose
                    // ammunition may be synchronized.
                    whatToSend.SaveAmmunitionSupervision = realOrSub.ToList();

                    // Records the server member as handled on this path. The else branch below
                    // records the same id, but only when sd is present.
                    SyncWithServerSubAdmins.Add(sd.MemberId);

                    //################################
                    //Give the users a new limit
                    //################################

                    if (arrADTake.Count > 0)
                        await CalculateNewBalanceAccordingToLimit(arrADTake);
                    else
                    {
                        //################################
                        //Give the users a new limit
                        //################################
                        int whichServerMember = sd != null ? sd.MemberId : onTabletAdmin.MemberId;

                        // Only a positive member id is looked up. From the returned details, only
                        // the entries with MemberId 0 are used for the balance calculation.
                        if (whichServerMember > 0)
                            await CalculateNewBalanceAccordingToLimit(
                                (await GetMemberDetails(whichServerMember)).Where(x=>x.MemberId==0).ToList());
                    }

                    // The screen status is set to EndProcessing before the upload starts. Nothing
                    // changes when no progress screen is attached.
                    if (ScreenProgress != null)
                        ScreenProgress.Status = ProgressState.EndProcessing;

                    // Uploading happens only on the branch where at least one member qualified for
                    // ammunition synchronization.
                    await UploadAmmunition();

                }
                else
                {

                    //#####################
                    //Dan niet synchroniseren
                    //#####################
                    if (sd != null)
                        SyncWithServerSubAdmins.Add(sd.MemberId);
                }
            }

        }
       

       /// <summary>
       /// Each member category read with GetMemberCategories(false) is saved again as a new object
       /// built by the copy constructor.
       /// </summary>
       private async Task LoadMemberCategories()
        {
                // The false argument sets which categories are read. Every row returned is saved
                // in the loop below.
                List<MemberCategories> onTabletMemberCategories = await _Database.GetMemberCategories(false);
                foreach (MemberCategories memberCat in onTabletMemberCategories)
                {
                    await _Database.Save(new MemberCategories(memberCat));
                }

        }

        /// <summary>
        /// Saves every target read with GetTarget(false). For an id in the list, the row saved is
        /// the first one in the same list with that id, which is the current row unless ids repeat.
        /// </summary>
        private async Task LoadTargets(List<int> IdsNotToUpdateOnTablet)
        {

            List<Target> onTabletTargets = await _Database.GetTarget(false);

            foreach (Target Target in onTabletTargets)
            {
                // If target does not contain any new information so we want to be sure that we don't remove inkoopsprijs if the user is not admin
                // If exists in response  don't need to download this target 
                var TargetElement = IdsNotToUpdateOnTablet.Contains(Target.TargetId)
                    ? onTabletTargets.FirstOrDefault(target => target.TargetId == Target.TargetId)
                    : null;

                // TargetElement is null for ids outside the list, so the target as read is saved
                // in that case.
                await _Database.SaveTarget(TargetElement ?? Target);

            }
        }

        /// <summary>
        /// Reads weapon categories twice with different flags. The first read stores each
        /// category-to-caliber-type link, and the second saves copies of the categories themselves.
        /// </summary>
        private async Task LoadWeaponInformation()
        {
            List<WeaponCategory> list = await _Database.GetWeaponCategories(true);

            foreach (WeaponCategory WeaponCategory in list)
            {
                await _Database.SaveCategoryCaliber(WeaponCategory.WeaponCategoryId, WeaponCategory.CaliberTypeId);
            }

            // Saving happens through the copy constructor, so the saved object is a separate
            // instance from the one that was read.
            List<WeaponCategory> list2 = await _Database.GetWeaponCategories(false);

            foreach (WeaponCategory WeaponCategory in list2)
            {
                await _Database.SaveWeaponCategory(new WeaponCategory(WeaponCategory));
            }


        }

        /// <summary>
        /// Caliber types are all saved first, then the calibers read with GetCalibers(false, false,
        /// true). The calibers are read before the types are saved.
        /// </summary>
        private async Task LoadCaliberTypesFromServer()
        {
                var cal = await _Database.GetCalibers(false,false, true);
                List<CaliberTypes> localCaliberTypesList = await _Database.GetCaliberTypes();

                foreach (CaliberTypes ct in localCaliberTypesList)
                {
                    await _Database.SaveCaliberTypes(ct);
                }

                foreach (Caliber caliberOld in cal)
                {
                    await _Database.SaveCaliber(caliberOld);
                }
        }
        /// <summary>
        /// Every weapon type read from the local database is saved back unchanged.
        /// </summary>
        private async Task LoadWeaponTypesFromServer()
        {

            List<WeaponTypes> localWeaponTypesList = await _Database.GetWeaponTypes();
            foreach (WeaponTypes wpType in localWeaponTypesList)
            {
                await _Database.SaveWeaponTypes(wpType);
            }
        }
        /// <summary>
        /// Both lists are read before anything is saved. User tags are then saved before user tag
        /// types.
        /// </summary>
        private async Task LoadUserTags()
        {
            List<UserTags> myOnTabletUserTags = await _Database.GetUserTags();
            List<UserTagTypes> myOnTabletUserTagTypes = await _Database.GetUserTagTypes();
            // UserTaggen erin gooien
            foreach (UserTags myListUserTag in myOnTabletUserTags)
            {
                await _Database.SaveUserTag(myListUserTag);
            }

            foreach (UserTagTypes ut in myOnTabletUserTagTypes)
            {
                await _Database.SaveUserTagTypes(ut);
            }
        }

        /// <summary>
        /// Weapons are read with the flags given here. Any weapon whose id is in the list is
        /// skipped and not saved.
        /// </summary>
        private async Task LoadWeapons(List<int> IdsNotToUpdateOnTablet)
        {

            //We storten de nummers van wapens die ophalen in een parameter want die mogen niet opnieuw worden opgehaald.
            List<Weapons> list = await _Database.GetWeapons(true, "0", false, true, false);

            // An empty list saves every weapon that was read.
            foreach (Weapons weapon in list)
            {
                if (!IdsNotToUpdateOnTablet.Contains(weapon.WeaponId))
                {
                    await _Database.SaveWeapon(weapon);
                }
                    
             
            }
        }

        /// <summary>
        /// Every canteen item read with GetCanteenItems(false) is saved back one at a time.
        /// </summary>
        private async Task LoadCanteenItems()
        {
                var list = await _Database.GetCanteenItems(false);

                foreach (CanteenItems item in list)
                {
                    await _Database.SaveCanteenItem(item);
                }
            
        }
        /// <summary>
        /// Introducee register rows whose ids are in the list are skipped. All other rows are saved
        /// as read.
        /// </summary>
        private async Task LoadIntroduceeRegister(List<int> IdsNotToUpdateOnTablet)
        {
            var list = await _Database.GetIntroduceeRegister(false);

            foreach (IntroduceeRegister item in list)
            {
                if (!IdsNotToUpdateOnTablet.Contains(item.IntroduceeRegisterId))
                {
                    await _Database.SaveIntroduceeRegister(item);
                }
            }
        }

        /// <summary>
        /// Weapon handout history rows whose ids are in the list are skipped. All other rows are
        /// saved as read.
        /// </summary>
        private async Task LoadWeaponsHandoutHistory(List<int> IdsNotToUpdateOnTablet)
        {

            var list = await _Database.GetWeaponsHandoutHistory(false);

            foreach (WeaponsHandoutHistory item in list)
            {
                //Opgehaald dus overslaan
                if (!IdsNotToUpdateOnTablet.Contains(item.WeaponHandoutHistoryId))
                {
                    await _Database.SaveWeaponHandoutHistory(item);
                }
            }
        }

        /// <summary>
        /// Every attendance history row read with the false flag is saved again.
        /// </summary>
        private async Task LoadAttendanceHistory()
        {
                List<AttendanceHistory> onTabletAttendanceHistory = await _Database.GetAttendanceHistory(false);
                foreach (AttendanceHistory aH in onTabletAttendanceHistory)
                {
                    await _Database.SaveAttendanceHistory(aH);
                }

        }
        /// <summary>
        /// Every attendance status type is saved again through AttendanceStatusTypeSave.
        /// </summary>
        private async Task LoadAttendanceStatusType()
        {
                List<AttendanceStatusType> onTabletAttendanceStatusTypes = await _Database.GetAttendanceStatusTypes();
                foreach (AttendanceStatusType aST in onTabletAttendanceStatusTypes)
                {
                    await _Database.AttendanceStatusTypeSave(aST);
                }
        }

        /// <summary>
        /// Each attendance row is saved as a copy of the listed fields. BankMinutes is kept only
        /// for ids in arrDate and is 0 for all others. For example, with arrDate [12], attendance
        /// 12 keeps 30 bank minutes while attendance 13 is saved with 0.
        /// </summary>
        private async Task LoadAttendance(List<int> arrDate)
        {

                //Attendance
                List<Attendance> onTabletAttendance = await _Database.GetAttendance(false);
                foreach (Attendance attendance in onTabletAttendance)
                {
                    //Tot 3.2.66 waren er problemen met
                    //het doorsturen van de bank minutes
                    var elementAttendance = new Attendance()
                    {
                        AttendanceId = attendance.AttendanceId,
                        DeletedDate = attendance.DeletedDate,
                        DeletedBy = attendance.DeletedBy,
                        CreatedDate = attendance.CreatedDate,
                        ModifiedDate = attendance.ModifiedDate,
                        MemberId = attendance.MemberId,
                        MemberContribution = attendance.MemberContribution,
                        Intake = attendance.Intake,
                        WeaponStartDuration = attendance.WeaponStartDuration,
                        AttendanceStatus = attendance.AttendanceStatus,
                        Exam = attendance.Exam,
                        InvoiceId = attendance.InvoiceId,
                        AttendanceFormOfPayment = attendance.AttendanceFormOfPayment,
                        Remark = attendance.Remark,
                        Date = attendance.Date,
                        Amount = attendance.Amount,
                        ContributionType = attendance.ContributionType,
                        ActivityType = attendance.ActivityType,
                        AttendanceType = attendance.AttendanceType,
                        Guest = attendance.Guest,
                        CreatedBy = attendance.CreatedBy,
                        ModifiedBy = attendance.ModifiedBy,
                        BankMinutes = (arrDate.Contains(attendance.AttendanceId)) ? attendance.BankMinutes : 0
                    };
                    // Saves the copy rather than the object read, so the BankMinutes rule above
                    // always applies.
                    await _Database.Save(elementAttendance);

                }
        }

        /// <summary>
        /// Each user role is saved as a new copy built from the row that was read.
        /// </summary>
        private async Task LoadUserRoles()
        {
            List<UserRoles> onTabletUserRoles = await _Database.GetUserRoles(false);

            foreach (UserRoles userRole in onTabletUserRoles)
            {
                await _Database.Save(new UserRoles(userRole));
            }
        }

        /// <summary>
        /// The sales data call runs whenever SyncAmountFromClient is not null, because a list count
        /// is never below zero. It passes each mutation field, the JSON string and the wallet
        /// history straight through.
        /// </summary>
        private async Task LoadSalesData(mutationSync SyncAmountFromClient, List<ReceiveMutations> List, string Json_WT ,List<WalletTransactionHistory> listWalletTransactionHistory, decimal amount)
        {
            //Date for online shop
            if (SyncAmountFromClient != null && List.Count >= 0)
            {
                //Er moeten nog onkosten gemaakt worden, oa sync ivm ammukosten en opbrengsten identifier
                await _Database.SaveAndSynchronizeSalesData(
                   SyncAmountFromClient.identifier,
                           SyncAmountFromClient.mutationId,
                           List,
                           SyncAmountFromClient.description,
                           SyncAmountFromClient.amount,
                           SyncAmountFromClient.discountAmount,
                           SyncAmountFromClient.createDate,
                           SyncAmountFromClient.modifiedDate,
                           SyncAmountFromClient.modifiedBy,
                           SyncAmountFromClient.createdBy,
                           SyncAmountFromClient.deletedBy,
                           SyncAmountFromClient.deletedDate,
                           SyncAmountFromClient.stateId,
                           SyncAmountFromClient.accountTypeId,
                           SyncAmountFromClient.invoiceTypeId,
                           SyncAmountFromClient.bundleId,
                           SyncAmountFromClient.things,
                           SyncAmountFromClient.sendMail,
                           SyncAmountFromClient.invoiceSendDate,
                           SyncAmountFromClient.invoiceDueDate,
                           SyncAmountFromClient.requestPayment,
                           SyncAmountFromClient.divideOver,
                           SyncAmountFromClient.periodCost,
                           SyncAmountFromClient.directDebit,
                           SyncAmountFromClient.notifyWhenSend,
                           SyncAmountFromClient.remark,
                           Json_WT,
                           listWalletTransactionHistory);
            }

            // Runs whether or not the sales data was saved, and applies the given amount to the
            // balance.
            await _Database.UpdateBalance(amount);
        }

        /// <summary>
        /// Ammunition categories whose ids are in the list are skipped. All other categories are
        /// saved as read.
        /// </summary>
        private async Task LoadAmmunitionCategories(List<int> IdsAmmunitionCategoriesNotToUpdateOnTablet)
        {
            // Both the category read and the id list are used as given. An empty id list saves
            // every category.
            List<AmmunitionCategories> OnTabletAmmunitionCategories = await _Database.GetAmmunitionCategories(false);
            foreach (AmmunitionCategories AC in OnTabletAmmunitionCategories)
            {

                if (!IdsAmmunitionCategoriesNotToUpdateOnTablet.Contains(AC.AmmunitionCategoryId))
                {
                    await _Database.SaveAmmunitionCategory(AC);
                }
            }
        }

        /// <summary>
        /// Every setting read with GetSettings(false) is saved back unchanged.
        /// </summary>
        private async Task LoadSettings()
        {
                //Settings
                List<Setting> OnTabletSettings = await _Database.GetSettings(false);

                // The saves happen in a loop, one row at a time, in the order the rows were read.
                foreach (Setting settings in OnTabletSettings)
                {
                    await _Database.Save(settings);
                }

            
        }
        /// <summary>
        /// Does nothing when no user settings exist locally. If the JSON string is non-empty, every
        /// UserSettings row is first marked deleted with raw SQL. The rows read earlier are then
        /// saved again, with the values they had before that update.
        /// </summary>
        private async Task LoadUserSettings(string json_UserSettings)
        {
            //################################################
            //PaymentTerminal, Bank Instellingen etc
            //################################################

            List<UserSettings> listPaymentTerminals = await _Database.GetUserSettings(false);

            // Payment terminal or bank was already on the ipad
            if (listPaymentTerminals.Any())
            {
                // Payment terminal is still not on the server
                if (!string.IsNullOrEmpty(json_UserSettings))
                {
                    //Maak afschrijvingen naar 0.
                    await _Database.ExecuteRaw($"UPDATE UserSettings SET DeletedDate=1,DeletedBy=0");
                }

                // These objects were read before the raw update, so saving them writes back their
                // earlier DeletedDate and DeletedBy values.
                foreach (UserSettings settings in listPaymentTerminals)
                {
                    await _Database.Save(settings);
                }
            }
        }
        /// <summary>
        /// Saves Sytarex types first. It then reads the cards and saves the given results when the
        /// list is not null. The cards are saved last, and the existing comment ties that order to
        /// the key relation.
        /// </summary>
        private async Task LoadSytarexInformation(List<SytarexResults>? notes)
        {
            // The types list is read with the false flag, and every type in it is saved again.
            List<SytarexTypes> list = await _Database.GetSytarexTypes(false);
            foreach (SytarexTypes icctype in list)
            {
                await _Database.SaveSytarexType(icctype);
            }

            //Json_SytarexResults kan null zijn
            var cards = await _Database.GetSytarexCards();

            //Eerst Sytarex Results dan Cards (cascades met fkey relatie werkt niet :()

            if (notes != null)
            {
                // A null notes list skips this loop entirely, so only the types and cards are
                // saved.
                foreach (SytarexResults sytarex in notes)
                {
                    await _Database.SaveSytarexResult(sytarex);
                }
            }

            // The cards were read before the results were saved, and each one is written back
            // after them.
            foreach (SytarexCards card in cards)
            {
                await _Database.SaveSytarexCard(card);
            }
        }
    }
   
}
