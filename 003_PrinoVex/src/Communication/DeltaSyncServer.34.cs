/*
 * Merges a JSON batch of member records from a sync client into the local member table, then
 * answers the client. Each received record is matched to a stored one by Guid, or failing that by
 * administration number. A number clash with a different Guid moves the stored member aside, so
 * the received one is inserted as new. Guid matches are overwritten with a fresh copy of the
 * received data, and all others are added. Counters on the client's Target row and the
 * LatestPublicNumber setting are changed through main-thread tasks that are not awaited, and a
 * success response is sent once the loop ends.
 */
using System;
using System.Linq;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using Microsoft.Maui.ApplicationModel;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// Declared async void, so a caller cannot await it or see it fail. Any exception thrown
        /// inside the try is logged by the catch at the end, and on that path no response is sent.
        /// </summary>
        private async void AddShootersInDatabase(string jsonData)
        {
            try
            {
                Logger.WriteToLogSyncing("DeltaSyncServer.AddShootersInDatabase", "", "Start AddShootersInDatabase", 3, null, null);
                // The null-conditional length makes a null jsonData log an empty value instead of
                // throwing at this step.
                Logger.WriteToLogSyncing("DeltaSyncServer.AddShootersInDatabase", "", "Start AddShootersInDatabase --> " + jsonData?.Length, 3, null, null);

                // A JSON literal null yields a null list, and the foreach below then throws into
                // the catch.
                var receiveData = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<ShooterDataModel>>(jsonData);
                Logger.WriteToLogSyncing("DeltaSyncServer.AddShootersInDatabase", "", "data deserialize", 3, null, null);

                // The stored members are read once before the loop. Records added during this
                // batch are not in the list, so later entries of the same batch cannot match them.
                // Renames made below do change the objects held in it.
                System.Collections.Generic.List<ShooterDataModel>? shooterDataList = await Database.Database.GetShooterDataModelsAsync();
                // cPublicNumber stays -1 until the first record is handled. shooterCounterTotal
                // counts the records seen and drives both the progress log and the empty-batch
                // check after the loop.
                int cPublicNumber = -1, shooterCounter = 0, shooterCounterTotal = 0;

                Logger.WriteToLogSyncing("DeltaSyncServer.AddShootersInDatabase", "", "Start foreach", 3, null, null);
                foreach (ShooterDataModel receiveShooter in receiveData)
                {
                    shooterCounter += 1;
                    shooterCounterTotal += 1;

                    // A Guid match is the primary identity: a stored member found this way is
                    // later overwritten rather than added.
                    ShooterDataModel? curShooter = shooterDataList.FirstOrDefault(x => x.Guid == receiveShooter.Guid);

                    if (curShooter == null)
                    {
                        // Without a Guid match, the member is matched by administration number
                        // instead. Numeric values are compared as integers and other values as
                        // plain text. Comparing parsed values treats "007" and "7" as the same
                        // number.
                        curShooter = int.TryParse(receiveShooter.AdministrationNumber, out int shooterNumber)
                            ? shooterDataList.FirstOrDefault(x => int.TryParse(x.AdministrationNumber, out int storedNumber) && storedNumber == shooterNumber)
                            : shooterDataList.FirstOrDefault(x => x.AdministrationNumber == receiveShooter.AdministrationNumber);

                        if (curShooter != null)
                        {
                            // The stored member with the same number but a different Guid is first
                            // saved under the received number with "zzz" appended, so the received
                            // member is then added as a new one.
                            string? identityNumber = curShooter.AdministrationNumber;
                            // Example: stored "007" and received "7" with different Guids. The
                            // parsed numbers match and the stored member becomes "7zzz". Since
                            // "7zzz" neither parses as an integer nor equals "7", later entries of
                            // this batch with number 7 will not match it again.
                            curShooter.AdministrationNumber = receiveShooter.AdministrationNumber + "zzz";
                            // The update count is discarded, so the received member is inserted
                            // with the same number even if this rename did not take effect.
                            _ = await Database.Database.UpdateShooterDataModelAsync(curShooter);

                            curShooter = null;
                        }
                    }

                    // Queued on the main thread and not awaited, so this read-modify-write of the
                    // client's Target may run after later loop steps. One increment is queued per
                    // received record, while a single decrement is queued after the loop.
                    _ = MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        Database.Models.Target curTarget = await Database.Database.GetTargetByGuidAsync(clientGuid);
                        curTarget.MemberCountExport += 1;
                        _ = await Database.Database.UpdateTargetAsync(curTarget);
                    });

                    ShooterDataModel newShooterDataModel;
                    // A null entry ends the whole method here. The remaining records, the
                    // LatestPublicNumber update, the decrement and the success response are all
                    // skipped, and the client is contacted on the same Response_ channel instead.
                    if (receiveShooter != null)
                    {
                        // The public number is taken from the first record only, then counted up
                        // by one per record, whatever PublicNumber the later records carry.
                        // Example: a first PublicNumber of "120" and three records give 120, 121,
                        // 122. int.Parse throws on a null or non-numeric first value, which lands
                        // in the catch.
                        if (cPublicNumber == -1)
                        {
                            cPublicNumber = int.Parse(receiveShooter.PublicNumber);
                        }
                        else
                        {
                            cPublicNumber++;
                        }

                        // The copy keeps the sender's Guid and numbers as received, so a
                        // Guid-matched member is fully replaced by the received values, not merged
                        // with them. The boolean flags at the end are derived from the integer
                        // codes. Within each group only the flag whose enum value equals the code
                        // is true, and a code outside the enum leaves every flag of that group
                        // false.
                        newShooterDataModel = new ShooterDataModel()
                        {
                            Guid = receiveShooter.Guid,
                            AdministrationNumber = receiveShooter.AdministrationNumber,
                            PublicNumber = receiveShooter.PublicNumber,
                            Gender = receiveShooter.Gender,
                            FirstName = receiveShooter.FirstName,
                            Infix = receiveShooter.Infix,
                            LastName = receiveShooter.LastName,
                            DisplayName = receiveShooter.DisplayName,
                            Initials = receiveShooter.Initials,
                            BirthDate = receiveShooter.BirthDate,
                            BirthPlace = receiveShooter.BirthPlace,
                            IsBirthDateVisible = receiveShooter.IsBirthDateVisible,
                            AddressRoad = receiveShooter.AddressRoad,
                            AddressCity = receiveShooter.AddressCity,
                            AddressPostalcode = receiveShooter.AddressPostalcode,
                            Phone = receiveShooter.Phone,
                            Email = receiveShooter.Email,
                            EmailInvoice = receiveShooter.EmailInvoice,
                            Website = receiveShooter.Website,
                            Iban = receiveShooter.Iban,
                            AccountHolder = receiveShooter.AccountHolder,
                            Bic = receiveShooter.Bic,
                            Notes = receiveShooter.Notes,
                            DossierPath = receiveShooter.DossierPath,
                            Debet = receiveShooter.Debet,
                            Credit = receiveShooter.Credit,
                            MembershipType = receiveShooter.MembershipType,
                            StartOfMembership = receiveShooter.StartOfMembership,
                            EndOfMembership = receiveShooter.EndOfMembership,
                            EndOfActiveMembership = receiveShooter.EndOfActiveMembership,
                            RemarksMembership = receiveShooter.RemarksMembership,
                            LicenseBeginDate = receiveShooter.LicenseBeginDate,
                            LicenseValidityDate = receiveShooter.LicenseValidityDate,
                            LicenseBenefactor = receiveShooter.LicenseBenefactor,
                            LicenseRemarks = receiveShooter.LicenseRemarks,
                            LicenseValidityType = receiveShooter.LicenseValidityType,
                            LicenseType = receiveShooter.LicenseType,
                            FirearmAcquisitionPermitBeginDate = receiveShooter.FirearmAcquisitionPermitBeginDate,
                            FirearmAcquisitionPermitValidityDate = receiveShooter.FirearmAcquisitionPermitValidityDate,
                            FirearmAcquisitionPermitNumber = receiveShooter.FirearmAcquisitionPermitNumber,
                            FirearmAcquisitionPermitRemarks = receiveShooter.FirearmAcquisitionPermitRemarks,
                            FirearmAcquisitionPermitIssued = receiveShooter.FirearmAcquisitionPermitIssued,
                            FirearmAcquisitionPermitPublicationDate = receiveShooter.FirearmAcquisitionPermitPublicationDate,
                            FirearmAcquisitionPermitIssuedReason = receiveShooter.FirearmAcquisitionPermitIssuedReason,
                            FirearmAcquisitionPermitIssuedModel = receiveShooter.FirearmAcquisitionPermitIssuedModel,
                            FirearmAcquisitionPermitStatus = receiveShooter.FirearmAcquisitionPermitStatus,
                            FirearmAcquisitionPermitIssuer = receiveShooter.FirearmAcquisitionPermitIssuer,
                            EvidenceOfConductBeginDate = receiveShooter.EvidenceOfConductBeginDate,
                            EvidenceOfConductValidityDate = receiveShooter.EvidenceOfConductValidityDate,
                            EvidenceOfConductPermitNumber = receiveShooter.EvidenceOfConductPermitNumber,
                            EvidenceOfConductPermitRemarks = receiveShooter.EvidenceOfConductPermitRemarks,
                            EvidenceOfConductPermitIssued = receiveShooter.EvidenceOfConductPermitIssued,
                            EvidenceOfConductPermitPublicationDate = receiveShooter.EvidenceOfConductPermitPublicationDate,
                            EvidenceOfConductPermitIssuedReason = receiveShooter.EvidenceOfConductPermitIssuedReason,
                            EvidenceOfConductPermitIssuedModel = receiveShooter.EvidenceOfConductPermitIssuedModel,
                            EvidenceOfConductPermitStatus = receiveShooter.EvidenceOfConductPermitStatus,
                            EvidenceOfConductPermitIssuer = receiveShooter.EvidenceOfConductPermitIssuer,
                            SilencerCertificateValidityDate = receiveShooter.SilencerCertificateValidityDate,
                            SilencerCertificateRemarks = receiveShooter.SilencerCertificateRemarks,
                            InDossier = receiveShooter.InDossier,
                            DossierAuthor = receiveShooter.DossierAuthor,
                            ECertAuthor = receiveShooter.ECertAuthor,
                            CreditCardNumber = receiveShooter.CreditCardNumber,
                            CreditCardApiToken = receiveShooter.CreditCardApiToken,
                            CreditCardPaymentExpirationDate = receiveShooter.CreditCardPaymentExpirationDate,
                            SalesPriceGroup = receiveShooter.SalesPriceGroup,

                            MemberTypeSr = receiveShooter.MemberType == (int)MemberType.Sr,
                            MemberTypeJr = receiveShooter.MemberType == (int)MemberType.Jr,
                            MemberTypeRo = receiveShooter.MemberType == (int)MemberType.Ro,
                            MemberTypeDonator = receiveShooter.MemberType == (int)MemberType.Donator,
                            MemberTypeErelid = receiveShooter.MemberType == (int)MemberType.ErelId,

                            MemberStatusActive = receiveShooter.MemberStatus == (int)MemberStatus.Active,
                            MemberStatusConditional = receiveShooter.MemberStatus == (int)MemberStatus.Conditional,
                            MemberStatusPassive = receiveShooter.MemberStatus == (int)MemberStatus.Passive,
                            MemberStatusErelid = receiveShooter.MemberStatus == (int)MemberStatus.ErelId,
                            MemberStatusSuspended = receiveShooter.MemberStatus == (int)MemberStatus.Suspended,
                            MemberStatusFormer = receiveShooter.MemberStatus == (int)MemberStatus.Former,
                            MemberStatusDeceased = receiveShooter.MemberStatus == (int)MemberStatus.Deceased,

                            LicenseTypeHg = receiveShooter.LicenseType == (int)LicenseType.Rifle,
                            LicenseTypeHa = receiveShooter.LicenseType == (int)LicenseType.Pistol,
                            LicenseTypeWa = receiveShooter.LicenseType == (int)LicenseType.SemiAuto,
                            LicenseTypeWb = receiveShooter.LicenseType == (int)LicenseType.FullAuto,
                            LicenseTypeWc = receiveShooter.LicenseType == (int)LicenseType.Wpb,
                            LicenseTypeWbWc = receiveShooter.LicenseType == (int)LicenseType.WbWpb,

                            FirearmAcquisitionPermitStatusGranted = receiveShooter.FirearmAcquisitionPermitStatus == (int)FirearmAcquisitionPermitStatus.Granted,
                            FirearmAcquisitionPermitStatusRejected = receiveShooter.FirearmAcquisitionPermitStatus == (int)FirearmAcquisitionPermitStatus.Rejected,
                            FirearmAcquisitionPermitStatusPending = receiveShooter.FirearmAcquisitionPermitStatus == (int)FirearmAcquisitionPermitStatus.Pending,

                            EvidenceOfConductPermitStatusAble = receiveShooter.EvidenceOfConductPermitStatus == (int)EvidenceOfConductPermitStatus.Able,
                            EvidenceOfConductPermitStatusReject = receiveShooter.EvidenceOfConductPermitStatus == (int)EvidenceOfConductPermitStatus.Reject,
                            EvidenceOfConductPermitStatusPending = receiveShooter.EvidenceOfConductPermitStatus == (int)EvidenceOfConductPermitStatus.Pending,
                        };
                    }
                    else
                    {
                        ContactSyncingUsers(clientGuid, $"Response_{shooterDataModel.Guid}");
                        return;
                    }

                    // Logs progress at every hundredth record, for example at 100 and 200 in a
                    // batch of 250.
                    if (shooterCounterTotal % 100 == 0)
                    {
                        Logger.WriteToLogSyncing("DeltaSyncServer.AddShootersInDatabase", "", $"Add shooters --> {shooterCounterTotal}", 3, null, null);
                    }

                    // Only a Guid match reaches here with curShooter set, because a number-only
                    // match was cleared above.
                    if (curShooter != null)
                    {
                        // A result of exactly 1 counts as success. Any other row count is added to
                        // the Target's MemberCountErrors through another unawaited main-thread
                        // task.
                        if (await Database.Database.UpdateShooterDataModelAsync(newShooterDataModel) == 1)
                        {
                            curShooter = null;
                        }
                        else
                        {
                            _ = MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                Database.Models.Target curTarget = await Database.Database.GetTargetByGuidAsync(clientGuid);
                                curTarget.MemberCountErrors += 1;
                                _ = await Database.Database.UpdateTargetAsync(curTarget);
                            });
                        }
                    }
                    else
                    {
                        // Runs only for records without a stored match.
                        res = await Database.Database.AddShooterDataModelAsync(newShooterDataModel);
                    }
                }
                Logger.WriteToLogSyncing("DeltaSyncServer.AddShootersInDatabase", "", "End foreach", 3, null, null);

                // Stores the final counter. In the example above, 122 gives "122".
                // With an empty batch nothing is stored.
                _ = MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // The lambda reads the counter after the loop has finished. Without this
                    // check, the untouched start value -1 would be written as the public number.
                    if (shooterCounterTotal == 0)
                    {
                        return;
                    }
                    Database.Models.Setting? setting = await Database.Database.GetSettingByPropertyNameAsync("LatestPublicNumber");
                    // cPublicNumber is read when the task runs, after the loop, so it holds the
                    // number given to the last record.
                    setting.Value = cPublicNumber.ToString();
                    _ = await Database.Database.UpdateSettingAsync(setting);
                });

                // A single decrement, queued after the per-record increments. None of these tasks
                // is awaited, so the response below may be sent before any counter update
                // finishes.
                _ = MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    Database.Models.Target curTarget = await Database.Database.GetTargetByGuidAsync(clientGuid);
                    curTarget.MemberCountExport -= 1;
                    _ = await Database.Database.UpdateTargetAsync(curTarget);
                });

                Logger.WriteToLogSyncing("DeltaSyncServer.AddShootersInDatabase", "", "send post back", 3, null, null);
                // Success true with an empty Data is the whole acknowledgement: it carries no
                // counts of added, updated or failed members.
                ClientServerRequestResponse cSRR = new()
                {
                    Success = true,
                    Data = ""
                };
                // The reply channel name comes from the shooterDataModel field, not from any
                // received record. It is the same channel used for the null-entry case.
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(cSRR), $"Response_{shooterDataModel.Guid}");
                Logger.WriteToLogSyncing("DeltaSyncServer.AddShootersInDatabase", "", "Stop AddShootersInDatabase", 3, null, null);
            }
            catch (Exception ex)
            {
                // Exceptions are only logged here, and the client gets no response on this path.
                // Failures inside the queued main-thread tasks do not reach this catch, because
                // those tasks are not awaited.
                Logger.WriteToLogSyncing("DeltaSyncServer.AddShootersInDatabase", "", ex.ToString(), 3, null, null);
            }
        }
    }
}
