/*
 * Runs one incremental sync pass: it sends the stored last-modified date to the API, parses the
 * reply and writes each returned record set into the local database through App.Engine.Database.
 * LastModifiedDate must already be set before this pass can run. Members come first, inside a
 * transaction begun on a database command, and are saved only when the server Version equals the
 * Version listed in memberChangedData and IsNewerObject reports the copy as newer. A later group
 * date then rewrites the stored addresses, PAS and identity document from settings. The other
 * collections follow in a fixed order, and any exception ends the pass with ResultCode -1 and
 * false.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using System.Linq;

namespace PrinoVex.Communication;

/// <summary>
/// This SyncClient class is used to sync everything, base & customer data. See SyncClient class for more information
/// </summary>

internal class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Asynchronously syncs changed records and tries to silently in the background do this, making the UI not block the user during the request to the servers.
    /// </summary>
    /// <returns>true on successful sync</returns>
    public override async Task<bool> LoadAsync()
    {
        // json starts as an empty string, so a failure before the API call hands the crash log an
        // empty payload rather than null.
        string json = "";
        List<MemberChangedDateResponse> memberChangedData = [];

        try
        {
            Dictionary<int, string> query;

            // A null date throws straight into the catch block, so the pass fails with ResultCode
            // -1 instead of sending an empty query.
            if (LastModifiedDate == null)
            {
                //First start or ResetData
                throw new Exception("LastModifiedDate is not set!");
            }
            else
            {
                query = new Dictionary<int, string>();
                // The query holds a single entry, key 1, with LastModifiedDate converted by
                // ConvertToATimestamp; GetValueOrDefault cannot fall back to its default here
                // because the null case has already thrown.
                query[1] = LastModifiedDate.GetValueOrDefault().ConvertToATimestamp();
            }

            json = await GetAllApiDataAsync(query);

            // The busy, timeout and connection-error flags are cleared as soon as the call returns
            // and before the payload is checked, so a null or unparsable reply still leaves them
            // cleared.
            IsBusy = false;
            IsTimeOut = false;
            IsConnectionError = false;

            if (json == null)
            {
                throw new Exception("No valid data from API (E02)");
            }

            // A null parse result throws with code E03, just as a null payload threw with E02.
            var result = ConvertTo<SyncApiResponse, string>(json);
            if (result == null)
            {
                throw new Exception("No valid JsonSyncObject in delta response (E03)");
            }

            #region Member change data
            // memberChangedData arrives as a string field inside the parsed response and is parsed
            // a second time with DeserializeYaml; its entries, looked up by id in the member loop,
            // supply the Version and ModificationDate_GroupId compared there.
            memberChangedData = BrivevioHelper.DeserializeYaml<List<MemberChangedDateResponse>>(result.memberChangedData);
            // A null list throws E04. An empty list is accepted, but then no entry matches and
            // every member is skipped.
            if (memberChangedData == null)
            {
                throw new Exception("No valid memberChangedData in delta response (E04)");
            }
            #endregion

            #region Weapons/Ammunition typenames need this
            // Each weapon gets its type names from the caliber, caliber type and ammunition
            // category lists of the same response, so this step runs before the weapons are saved
            // further down.
            if (result.weapons != null)
            {
                foreach (var w in result.weapons)
                {
                    w.AddTypeNames(result.calibers, result.caliberTypes, result.ammunitionCategories);
                }
            }
            #endregion

            #region Update since last change!

            // The transaction is begun only when there are members. Commit runs after the loop, so
            // an exception inside the loop skips it, and the using declaration disposes cmd when
            // the try block exits.
            if (result.members.Count > 0)
            {
                using var cmd = App.Engine.Database.GetCommand();
                cmd.BeginTransaction();
                foreach (var member in result.members)
                {
                    // FirstOrDefault takes the first entry with the same id. A member with no
                    // entry or a different Version is skipped entirely: server Version 7 with
                    // entry Version 7 proceeds, while entry Version 6 skips the member.
                    var dataOnClient = memberChangedData.FirstOrDefault(x => x.id == member.id);
                    if (dataOnClient != null && dataOnClient.Version == member.Version)
                    {
                        // Category dates are read before the save so that the group date can be
                        // compared with the same lookup afterwards. 4 is passed with the group id,
                        // 11 with the invoice recipient id, and 21 to 25 with the addresses, PAS
                        // and identity document, the last five with the extra true argument.
                        DateTime? ModificationDate_GroupId = App.Engine.Database.GetLastChangedDateOfASpecificCategory(4, member.member_group_id);
                        DateTime? ModificationDate_InvoiceRecipientId = App.Engine.Database.GetLastChangedDateOfASpecificCategory(11, member.invoice_recipient_id);
                        DateTime? ModificationDate_CurrentAddress = App.Engine.Database.GetLastChangedDateOfASpecificCategory(21, member.CurrentAddress, true);
                        DateTime? ModificationDate_InvoiceAddress = App.Engine.Database.GetLastChangedDateOfASpecificCategory(22, member.InvoiceAddress, true);
                        DateTime? ModificationDate_MailingAddress = App.Engine.Database.GetLastChangedDateOfASpecificCategory(23, member.MailingAddress, true);
                        DateTime? ModificationDate_Pas = App.Engine.Database.GetLastChangedDateOfASpecificCategory(24, member.PAS, true);
                        DateTime? ModificationDate_IdentityDocument = App.Engine.Database.GetLastChangedDateOfASpecificCategory(25, member.IdentityDocument, true);

                        // IsNewerObject checks member against DatabaseTable.Member under
                        // member.id. The member is saved only when the check both succeeds and
                        // reports IsNewer, and SaveOnlyWhenThereAreChanges is handed on to
                        // SaveMember.
                        IsNewerRecordResponse isNewer = await App.Engine.Database.IsNewerObject(member, DatabaseTable.Member, member.id);
                        if (isNewer.Success && isNewer.IsNewer)
                        {
                            await App.Engine.Database.SaveMember(member, isNewer.SaveOnlyWhenThereAreChanges);
                        }

                        // The group date is read again after the possible save. The block below
                        // runs only when the date moved forward and the memberChangedData entry
                        // still records the earlier date: with T1 before the save, T2 after it and
                        // T2 later than T1, an entry of T1 triggers the refresh and an entry of T2
                        // does not.
                        DateTime? ModificationDate_CategoryNewVersion_GroupId = App.Engine.Database.GetLastChangedDateOfASpecificCategory(4, member.member_group_id);
                        // Comparisons on nullable DateTime are false when either side is null, so
                        // a missing new or prior group date never triggers
                        // the address and document refresh below.
                        if ((ModificationDate_CategoryNewVersion_GroupId > ModificationDate_GroupId) && (dataOnClient.ModificationDate_GroupId == ModificationDate_GroupId))
                        {
                            // Each refresh block reads a stored setting by name and converts its
                            // value to the model type. It sets the member's id for that record,
                            // the member's Version, the new group date through
                            // ModifiedAtCastObjectLogic and the matching ModifiedBy, then sets
                            // Active to 1 and saves. A missing setting or a null conversion skips
                            // only that block.
                            Setting currentAddressSetting = App.Engine.Database.GetSetting("CurrentAddress");
                            if (currentAddressSetting != null)
                            {
                                var currentAddress = App.Engine.Database.ConvertTo<Address>(currentAddressSetting.value);
                                if (currentAddress != null)
                                {
                                    currentAddress.id = member.CurrentAddressId;
                                    currentAddress.Version = member.Version;
                                    currentAddress.ModifiedAt = ModificationDate_CategoryNewVersion_GroupId.ModifiedAtCastObjectLogic();
                                    currentAddress.ModifiedBy = member.CurrentAddressModifiedBy;
                                    currentAddress.Active = 1;
                                    await App.Engine.Database.SaveAddress(currentAddress);
                                }
                            }

                            // Same steps for the invoice address, using InvoiceAddressId and
                            // InvoiceAddressModifiedBy.
                            Setting invoiceAddressSetting = App.Engine.Database.GetSetting("InvoiceAddress");
                            if (invoiceAddressSetting != null)
                            {
                                var invoiceAddress = App.Engine.Database.ConvertTo<Address>(invoiceAddressSetting.value);
                                if (invoiceAddress != null)
                                {
                                    invoiceAddress.id = member.InvoiceAddressId;
                                    invoiceAddress.Version = member.Version;
                                    invoiceAddress.ModifiedAt = ModificationDate_CategoryNewVersion_GroupId.ModifiedAtCastObjectLogic();
                                    invoiceAddress.ModifiedBy = member.InvoiceAddressModifiedBy;
                                    invoiceAddress.Active = 1;
                                    await App.Engine.Database.SaveAddress(invoiceAddress);
                                }
                            }

                            // Same steps for the mailing address, using MailingAddressId and
                            // MailingAddressModifiedBy.
                            Setting mailingAddressSetting = App.Engine.Database.GetSetting("MailingAddress");
                            if (mailingAddressSetting != null)
                            {
                                var mailingAddress = App.Engine.Database.ConvertTo<Address>(mailingAddressSetting.value);
                                if (mailingAddress != null)
                                {
                                    mailingAddress.id = member.MailingAddressId;
                                    mailingAddress.Version = member.Version;
                                    mailingAddress.ModifiedAt = ModificationDate_CategoryNewVersion_GroupId.ModifiedAtCastObjectLogic();
                                    mailingAddress.ModifiedBy = member.MailingAddressModifiedBy;
                                    mailingAddress.Active = 1;
                                    await App.Engine.Database.SaveAddress(mailingAddress);
                                }
                            }

                            // Same steps for the PAS record, converted to Pas and stored with
                            // SavePas under member.PasId.
                            Setting pasSetting = App.Engine.Database.GetSetting("PAS");
                            if (pasSetting != null)
                            {
                                var pas = App.Engine.Database.ConvertTo<Pas>(pasSetting.value);
                                if (pas != null)
                                {
                                    pas.id = member.PasId;
                                    pas.Version = member.Version;
                                    pas.ModifiedAt = ModificationDate_CategoryNewVersion_GroupId.ModifiedAtCastObjectLogic();
                                    pas.ModifiedBy = member.PASModifiedBy;
                                    pas.Active = 1;
                                    await App.Engine.Database.SavePas(pas);
                                }
                            }

                            // Same steps for the identity document, stored with
                            // SaveIdentityDocument under member.IdentityDocumentId.
                            Setting identityDocumentSetting = App.Engine.Database.GetSetting("IdentityDocument");
                            if (identityDocumentSetting != null)
                            {
                                var identityDocument = App.Engine.Database.ConvertTo<IdentityDocument>(identityDocumentSetting.value);

                                if (identityDocument != null)
                                {
                                    identityDocument.id = member.IdentityDocumentId;
                                    identityDocument.Version = member.Version;
                                    identityDocument.ModifiedAt = ModificationDate_CategoryNewVersion_GroupId.ModifiedAtCastObjectLogic();
                                    identityDocument.ModifiedBy = member.IdentityDocumentModifiedBy;
                                    identityDocument.Active = 1;
                                    await App.Engine.Database.SaveIdentityDocument(identityDocument);
                                }
                            }
                        }
                    }
                }
                // Commit is reached only after every member has been processed, so all the awaited
                // saves in the loop, including the refreshed addresses and documents, run while
                // the transaction begun on cmd is open.
                cmd.Connection.Commit();
            }
            #endregion

            // The remaining collections are saved one record at a time in this order, each guarded
            // only by its Count. An exception in any save ends the pass, so the collections after
            // it are not written.
            if (result.attendances.Count > 0)
            {
                foreach (Attendance attendance in result.attendances)
                {
                    // Each attendance is assigned to an AttendanceHistory variable and stored as
                    // attendance history with the true flag.
                    AttendanceHistory history = attendance;
                    await App.Engine.Database.SaveAttendanceHistory(history, true);
                }
            }

            // These calibers, caliber types and ammunition categories were already used above to
            // name the weapons' types; here they are stored.
            if (result.calibers.Count > 0)
            {
                foreach (Caliber u in result.calibers)
                {
                    await App.Engine.Database.SaveCaliber(u);
                }
            }

            if (result.caliberTypes.Count > 0)
            {
                foreach (CaliberTypes u in result.caliberTypes)
                {
                    await App.Engine.Database.SaveCaliberType(u);
                }
            }

            if (result.ammunitionCategories.Count > 0)
            {
                foreach (AmmunitionCategories u in result.ammunitionCategories)
                {
                    await App.Engine.Database.SaveAmmunitionType(u);
                }
            }

            if (result.ammunition.Count > 0)
            {
                foreach (Ammunition u in result.ammunition)
                {
                    await App.Engine.Database.SaveAmmunition(u);
                }
            }

            if (result.walletTransactionHistory.Count > 0)
            {
                foreach (WalletTransactionHistory history in result.walletTransactionHistory)
                {
                    await App.Engine.Database.SaveWalletTransactionHistory(history);
                }
            }

            if (result.salesDataHistory.Count > 0)
            {
                foreach (SalesDataHistory u in result.salesDataHistory)
                {
                    await App.Engine.Database.SaveSalesDataHistory(u);
                }
            }

            if (result.canteenItemsHistory.Count > 0)
            {
                // canteenItemsHistory entries are typed as AttendanceHistory and go through
                // SaveAttendanceHistory with the same true flag as the attendances.
                foreach (AttendanceHistory u in result.canteenItemsHistory)
                {
                    await App.Engine.Database.SaveAttendanceHistory(u, true);
                }
            }

            if (result.attendanceStatusTypes.Count > 0)
            {
                foreach (AttendanceStatusType u in result.attendanceStatusTypes)
                {
                    await App.Engine.Database.SaveAttendanceStatusTypes(u);
                }
            }

            if (result.memberCategories.Count > 0)
            {
                foreach (MemberCategories u in result.memberCategories)
                {
                    await App.Engine.Database.SaveMemberCategories(u);
                }
            }

            if (result.targets.Count > 0)
            {
                foreach (Target u in result.targets)
                {
                    await App.Engine.Database.SaveTarget(u);
                }
            }

            if (result.userRoles.Count > 0)
            {
                foreach (UserRoles u in result.userRoles)
                {
                    await App.Engine.Database.SaveUserRoles(u);
                }
            }

            if (result.weaponCategories.Count > 0)
            {
                foreach (WeaponCategory u in result.weaponCategories)
                {
                    await App.Engine.Database.SaveWeaponCategory(u);
                }
            }

            if (result.weaponTypes.Count > 0)
            {
                foreach (WeaponTypes u in result.weaponTypes)
                {
                    await App.Engine.Database.SaveWeaponType(u);
                }
            }

            if (result.userTagTypes.Count > 0)
            {
                foreach (UserTagTypes u in result.userTagTypes)
                {
                    await App.Engine.Database.SaveUserTagType(u);
                }
            }

            if (result.userTags.Count > 0)
            {
                foreach (UserTags u in result.userTags)
                {
                    await App.Engine.Database.SaveUserTag(u);
                }
            }

            // weapons is null-checked here as above.
            if (result.weapons != null && result.weapons.Count > 0)
            {
                // Weapons are saved carrying the type names added earlier in this pass.
                foreach (Weapons u in result.weapons)
                {
                    await App.Engine.Database.SaveWeapon(u);
                }
            }

            if (result.weaponsHandoutHistory.Count > 0)
            {
                foreach (WeaponsHandoutHistory u in result.weaponsHandoutHistory)
                {
                    await App.Engine.Database.SaveWeaponHandoutHistory(u);
                }
            }

            if (result.introduceeRegister.Count > 0)
            {
                foreach (IntroduceeRegister c in result.introduceeRegister)
                {
                    // An introducee record is saved only when its member_id resolves to a local
                    // member, whose ext_id is first copied into ext_member_id. Records without a
                    // local member are dropped without an error. Members saved earlier in this
                    // pass can already be found here.
                    Member m = App.Engine.Database.GetMember(c.member_id);
                    if (m != null)
                    {
                        c.ext_member_id = m.ext_id;
                        await App.Engine.Database.SaveIntroduceeRegister(c);
                    }
                }
            }

            if (result.sytarexTypes.Count > 0)
            {
                foreach (SytarexTypes c in result.sytarexTypes)
                {
                    await App.Engine.Database.SaveSytarexType(c);
                }
            }

            if (result.sytarexCards.Count > 0)
            {
                foreach (SytarexCards c in result.sytarexCards)
                {
                    await App.Engine.Database.SaveSytarexCard(c);
                }
            }

            if (result.sytarexResults.Count > 0)
            {
                foreach (SytarexResults c in result.sytarexResults)
                {
                    await App.Engine.Database.SaveSytarexResults(c);
                }
            }

            // Settings are stored after the member block, so any group-change refresh in this pass
            // reads the address and document settings as they were before this response.
            if (result.settings.Count > 0)
            {
                foreach (Setting s in result.settings)
                {
                    await App.Engine.Database.SaveSetting(s);
                }
            }

            if (result.userSettings.Count > 0)
            {
                foreach (UserSettings u in result.userSettings)
                {
                    await App.Engine.Database.SaveUserSettings(u);
                }
            }
        }
        catch (Exception ex)
        {
            // Every failure, including the E02 to E04 checks and the missing LastModifiedDate, is
            // logged with whatever JSON was received and reported through ResultCode -1 and false
            // instead of being rethrown.
            AppHelper.LogToCrashlytics(ex, json);
            ResultCode = -1;
            return false;
        }

        // Reached only when every collection was processed without an exception.
        return true;
    }
}
