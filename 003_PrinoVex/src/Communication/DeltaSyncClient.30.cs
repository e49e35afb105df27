/*
 * Pushes locally changed records to a sync server and pulls server-side changes into the local
 * store, one table at a time. GetRecordsToSend walks each table's unsent rows, selected against
 * _LastSyncTime. It checks every row with Db.IsNewerRecord, hands it to SendChangedTable, then
 * pushes wallet and sales records with their files and stores the server's sync time.
 * GetRecordsToReceive fetches each table with GetChangedTable, runs the same check on rows changed
 * after _LastSyncTime, passes every row to SendChangedTable with false, and advances _LastSyncTime
 * once the server returns a sync time. Both methods share _LastSyncTime and the sending/receiving
 * flags with the base class, log and swallow exceptions, and always return 0.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Communication.Enums;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Enums;
using PrinoVex.Database.Models;
using PrinoVex.Dialogs.YesNo;
using PrinoVex.Language;
using PrinoVex.Models;
using Newtonsoft.Json;
using HttpResponseMessage = System.Net.Http.HttpResponseMessage;
using MessageResponse = PrinoVex.Communication.Models.MessageResponse;

namespace PrinoVex.Communication;

/// <summary>
/// Both public methods are declared with "new", so they hide the SyncClient versions rather than
/// override them: a call made through a reference typed as SyncClient runs the base method, not
/// these.
/// </summary>
internal class DeltaSyncClient : SyncClient, IClient
{
	/// <summary>
	/// Runs the whole outgoing pass in a fixed table order: Member, then the reference and record
	/// tables, wallet and sales data, handout history, settings, payment requests and files. The
	/// result is always 0 and does not carry a record count.
	/// </summary>
	public new async Task<int> GetRecordsToSend()
	{
		// Any exception from a database or server call is caught below, logged, and turned into
		// the same 0 result, so callers cannot tell a failed pass from a completed one by the
		// return value.
		try
		{
			// This flag is cleared when the method ends, however it ends, including an early
			// "return 0" from an Error result or a null sync-time response.
			_IsSendingToServer = true;
			// The figure logged is the fixed value int.MaxValue, not a count of pending rows, so
			// the log line only marks that a send pass started.
			int recordsToSend = int.MaxValue;
			if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information)) _Log.LogInformation("{S} records left to send", recordsToSend);

			// A _LastSyncTime with zero ticks is the default DateTime, meaning no sync time has
			// been loaded yet; in that case the filter falls back to a fixed start date converted
			// with ToGmt. Otherwise the filter is " WHERE Changed > '<last sync in GMT>'",
			// formatted with Settings.DateTimeMilliSeconds.
			var responseChangedDate = await SyncClient.GetChangedMembers((_LastSyncTime.Ticks == 0 ? $" WHERE Changed > '{new DateTime(2026, 1, 1).ToGmt().ToString(Settings.DateTimeMilliSeconds)}'" : $" WHERE Changed > '{_LastSyncTime.ToGmt().ToString(Settings.DateTimeMilliSeconds)}'"));
			// A null result skips the member step entirely and the pass moves on to attendance.
			if (responseChangedDate != null)
			{
				foreach (MemberChangedDateResponse csr in responseChangedDate)
				{
					// The check compares the incoming hash, change time, changer and IdCode with
					// the local Member row found by MemberId; its result decides whether this
					// member is processed at all.
					var localRecord = await Db.IsNewerRecord(csr.Hash, "Member", "MemberId", csr.MemberId, csr.Changed, csr.ChangedBy, csr.IdCode);
					// An Error result ends the whole pass at once with 0, leaving every later
					// table in this run unprocessed; the finally block still clears the sending
					// flag.
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					// Only a Different result reaches the notification, picture and send steps;
					// any other non-Error result hits the continue and the member is skipped.
					if (localRecord.ResponseType == ResponseType.Different)
					{
						// The changer is looked up from the ChangedBy value, and the sortable date
						// text is built from Changed, before the record is raised to listeners, so
						// the handler receives both fields already filled in.
						csr.Changer = await SyncClient.GetChanger(csr.ChangedBy);
						csr.Datum = Tools.DateSort(csr.Changed, OnlyDate: false);
						OnMemberSendingsHasChange.OnMemberChangedDateReceived(csr, false);
						// A picture notification is raised only when AddChangedMemberPicture
						// returns a file; a null file leaves the member data change as the only
						// event.
						SyncFile csFile = await AddChangedMemberPicture(csr.MemberId);
						if (csFile != null) OnMemberSendingsHasChange.OnPictureChangesSent(csr, false);
					}
					else continue;
					// The member row is loaded from the local store by MemberId and passed on with
					// false as the third argument, the same value the receive pass uses for its
					// tables.
					var response = await Db.FromServerMember(csr.MemberId);
					await SendChangedTable<Models.Member>(response, SyncTable.Member, false);
				}
			}

			#region Attendance

			// Each table block from here repeats one pattern: fetch rows not yet sent since
			// _LastSyncTime, stop the pass with 0 if the newer-record check errors, otherwise send
			// the row. A null list skips the block.
			var responseAttendance = await Db.GetAttendanceNotSend(_LastSyncTime);
			if (responseAttendance != null)
			{
				foreach (Attendance csr in responseAttendance)
				{
					// Unlike the member step, the result here is only tested for Error; a row that
					// compares as equal or older is still sent.
					var localRecord = await Db.IsNewerRecord(csr.Hash, "Attendance", "AttendanceId", csr.AttendanceId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					// No third argument is passed, so the send pass uses the method's default for
					// it, unlike the member step and every receive block, which pass false.
					await SendChangedTable<Attendance>(csr, SyncTable.Attendance);
				}
			}

			#endregion

			#region Caliber

			var ceCaliber = await Db.GetCaliberNotSend(_LastSyncTime);
			if (ceCaliber != null)
			{
				foreach (Caliber csr in ceCaliber)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "Caliber", "CaliberId", csr.CaliberId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<Caliber>(csr, SyncTable.Caliber);
				}
			}

			#endregion

			#region Caliber Types

			var ceCaliberTypes = await Db.GetCaliberTypesNotSend(_LastSyncTime);
			if (ceCaliberTypes != null)
			{
				foreach (CaliberTypes csr in ceCaliberTypes)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "CaliberTypes", "CaliberTypesId", csr.CaliberTypesId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<CaliberTypes>(csr, SyncTable.CaliberTypes);
				}
			}

			#endregion

			#region Ammunition categories

			var ceAmmunitionCategoriesTypes = await Db.GetAmmunitionCategoriesNotSend(_LastSyncTime);
			if (ceAmmunitionCategoriesTypes != null)
			{
				foreach (AmmunitionCategories csr in ceAmmunitionCategoriesTypes)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "AmmunitionCategories", "AmmunitionCategoriesId", csr.AmmunitionCategoriesId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<AmmunitionCategories>(csr, SyncTable.AmmunitionCategories);
				}
			}

			#endregion

			#region Ammunition

			var responseAmmunition = await Db.GetAmmunitionNotSend(_LastSyncTime);
			if (responseAmmunition != null)
			{
				foreach (Ammunition csr in responseAmmunition)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "Ammunition", "AmmunitionId", csr.AmmunitionId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<Ammunition>(csr, SyncTable.Ammunition);
				}
			}


			#endregion

			#region WalletTransactionHistory

			// Wallet history rows are sent without a newer-record check, so a failure here cannot
			// stop the pass with 0; each row is followed by its parent transaction's files.
			var responseWalletTransactionHistory = await Db.GetWalletTransactionHistoryNotSend(_LastSyncTime);
			if (responseWalletTransactionHistory != null)
			{
				foreach (WalletTransactionHistory csr in responseWalletTransactionHistory)
				{
					await SendWalletTransactionHistory(csr);
					// The parent transaction is loaded by the history row's WalletTransactionId so
					// that MakeFilesToSend works on the whole transaction rather than the single
					// history entry.
					WalletTransaction wt = await WalletHelper.GetWalletTransaction(csr.WalletTransactionId);
					await MakeFilesToSend(wt);
				}
			}

			#endregion

			#region SalesData

			// Sales data follows the same pattern as wallet history: send the row, load its wallet
			// transaction by WalletTransactionId, then prepare that transaction's files; there is
			// no newer-record check.
			var responseSalesData = await Db.GetSalesDataNotSend(_LastSyncTime);
			if (responseSalesData != null)
				foreach (SalesData sd in responseSalesData)
				{
					await SendSalesData(sd);
					WalletTransaction wt = await WalletHelper.GetWalletTransaction(sd.WalletTransactionId);
					await MakeFilesToSend(wt);
				}

			#endregion

			#region Attendance History
			var responseAttendanceHistory = await Db.GetAttendanceHistoryNotSend(_LastSyncTime);
			if (responseAttendanceHistory != null)
			{
				foreach (AttendanceHistory csr in responseAttendanceHistory)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "AttendanceHistory", "AttendanceHistoryId", csr.AttendanceHistoryId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<AttendanceHistory>(csr, SyncTable.AttendanceHistory);
				}
			}

			#endregion

			#region Attendance Status Type

			var responseAttendanceStatus = await Db.GetAttendanceStatusTypesNotSend(_LastSyncTime);
			if (responseAttendanceStatus != null)
			{
				foreach (AttendanceStatusType csr in responseAttendanceStatus)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "AttendanceStatusType", "AttendanceStatusTypeId", csr.AttendanceStatusTypeId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<AttendanceStatusType>(csr, SyncTable.AttendanceStatusTypes);
				}
			}

			#endregion

			#region Member Cats

			var responseMembersCategories = await Db.GetMemberCategoriesNotSend(_LastSyncTime);
			if (responseMembersCategories != null)
			{
				foreach (MemberCategories csr in responseMembersCategories)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "MemberCategories", "MemberCategoriesId", csr.MemberCategoriesId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<MemberCategories>(csr, SyncTable.MemberCategories);
				}
			}

			#endregion

			#region Target

			// Targets, their pictures, runs and shots are sent as four separate blocks in that
			// order, each with its own newer-record check.
			var responseTarget = await Db.GetTargetsNotSend(_LastSyncTime);
			if (responseTarget != null)
			{
				foreach (Target csr in responseTarget)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "Target", "TargetId", csr.TargetId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<Target>(csr, SyncTable.Target);
				}
			}

			#endregion

			#region Target Picture

			var responseTargetPicture = await Db.GetTargetPicturesNotSend(_LastSyncTime);
			if (responseTargetPicture != null)
			{
				foreach (TargetPicture csr in responseTargetPicture)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "TargetPicture", "TargetPictureId", csr.TargetPictureId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<TargetPicture>(csr, SyncTable.TargetPicture);
				}
			}

			#endregion

			#region Target Run

			var responseTargetRun = await Db.GetTargetRunsNotSend(_LastSyncTime);
			if (responseTargetRun != null)
			{
				foreach (TargetRun csr in responseTargetRun)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "TargetRun", "TargetRunId", csr.TargetRunId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<TargetRun>(csr, SyncTable.TargetRun);
				}
			}

			#endregion

			#region Target Shot

			var responseTargetShot = await Db.GetTargetShotsNotSend(_LastSyncTime);
			if (responseTargetShot != null)
			{
				foreach (TargetShot csr in responseTargetShot)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "TargetShot", "TargetShotId", csr.TargetShotId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<TargetShot>(csr, SyncTable.TargetShot);
				}
			}

			#endregion

			#region WeaponCategory

			var responseWeaponCategory = await Db.GetWeaponCategoryNotSend(_LastSyncTime);
			if (responseWeaponCategory != null)
			{
				foreach (WeaponCategory csr in responseWeaponCategory)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "WeaponCategory", "WeaponCategoryId", csr.WeaponCategoryId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<WeaponCategory>(csr, SyncTable.WeaponCategory);
				}
			}

			#endregion

			#region WeaponType

			var responseWeaponType = await Db.GetWeaponTypesNotSend(_LastSyncTime);
			if (responseWeaponType != null)
			{
				foreach (WeaponTypes csr in responseWeaponType)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "WeaponTypes", "WeaponTypesId", csr.WeaponTypesId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<WeaponTypes>(csr, SyncTable.WeaponTypes);
				}
			}

			#endregion

			#region UserTagTypes

			var responseUserTagTypes = await Db.GetUserTagTypesNotSend(_LastSyncTime);
			if (responseUserTagTypes != null)
			{
				foreach (UserTagTypes csr in responseUserTagTypes)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "UserTagTypes", "UserTagTypesId", csr.UserTagTypesId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<UserTagTypes>(csr, SyncTable.UserTagTypes);
				}
			}

			#endregion

			#region UserTags

			var responseUserTags = await Db.GetUserTagsNotSend(_LastSyncTime);
			if (responseUserTags != null)
			{
				foreach (UserTags csr in responseUserTags)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "UserTags", "UserTagsId", csr.UserTagsId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<UserTags>(csr, SyncTable.UserTags);
				}
			}

			#endregion

			#region Weapons

			// Weapons are read through WeaponsHelper instead of Db, but the check and send steps
			// are the same as for the other tables.
			var responseWeapons = await WeaponsHelper.GetWeaponsNotSend(_LastSyncTime);
			if (responseWeapons != null)
			{
				foreach (Weapons csr in responseWeapons)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "Weapons", "WeaponsId", csr.WeaponsId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<Weapons>(csr, SyncTable.Weapons);
				}
			}

			#endregion

			#region CanteenItems

			var responseCanteenItems = await Db.GetCanteenItemsNotSend(_LastSyncTime);
			if (responseCanteenItems != null)
			{
				foreach (CanteenItems csr in responseCanteenItems)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "CanteenItems", "CanteenItemsId", csr.CanteenItemsId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<CanteenItems>(csr, SyncTable.CanteenItems);
				}
			}

			#endregion

			#region WeaponsHandoutHistory

			// Handout history does not go through SendChangedTable; each row is saved through
			// WeaponsHelper with true as the second argument.
			var responseWeaponsHandoutHistory = await Db.GetWeaponsHandoutHistoryNotSend(_LastSyncTime);
			if (responseWeaponsHandoutHistory != null)
			{
				foreach (WeaponsHandoutHistory csr in responseWeaponsHandoutHistory)
				{
					SaveWeaponHandoutHistoryResponse  response = await WeaponsHelper.SaveWeaponsHandoutHistory(csr, true);
					// An Error here only leaves this loop with break; unlike a failed newer-record
					// check, the pass carries on with the remaining tables.
					if (response.OperationType == OperationType.Error) break;
				}
			}

			#endregion

			#region IntroduceeRegister

			var responseIntroduceeRegister = await Db.GetIntroduceeRegisterNotSend(_LastSyncTime);
			if (responseIntroduceeRegister != null)
			{
				foreach (IntroduceeRegister csr in responseIntroduceeRegister)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "IntroduceeRegister", "IntroduceeRegisterId", csr.IntroduceeRegisterId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<IntroduceeRegister>(csr, SyncTable.IntroduceeRegister);
				}
			}

			#endregion

			#region SytarexTypes

			var responseSytarexTypes = await Db.GetSytarexTypesNotSend(_LastSyncTime);
			if (responseSytarexTypes != null)
			{
				foreach (SytarexTypes csr in responseSytarexTypes)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "SytarexTypes", "SytarexTypesId", csr.SytarexTypesId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<SytarexTypes>(csr, SyncTable.SytarexTypes);
				}
			}

			#endregion

			#region SytarexCards

			var responseSytarexCards = await Db.GetSytarexCardsNotSend(_LastSyncTime);
			if (responseSytarexCards != null)
			{
				foreach (SytarexCards csr in responseSytarexCards)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "SytarexCards", "SytarexCardsId", csr.SytarexCardsId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<SytarexCards>(csr, SyncTable.SytarexCards);
				}
			}

			#endregion

			#region SytarexResults

			var responseSytarexResults = await Db.GetSytarexResultsNotSend(_LastSyncTime);
			if (responseSytarexResults != null)
			{
				foreach (SytarexResults csr in responseSytarexResults)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "SytarexResults", "SytarexResultsId", csr.SytarexResultsId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<SytarexResults>(csr, SyncTable.SytarexResults);
				}
			}

			#endregion

			#region Settings

			// Settings, user settings and payment requests are the last table blocks before files;
			// each stops the pass with 0 on an Error check.
			var responseSetting = await Db.GetSettingsNotSend(_LastSyncTime);
			if (responseSetting != null)
			{
				foreach (Setting csr in responseSetting)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "Setting", "SettingId", csr.SettingId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<Setting>(csr, SyncTable.Setting);
				}
			}

			#endregion

			#region UserSettings

			var responseUserSetting = await Db.GetUserSettingsNotSend(_LastSyncTime);
			if (responseUserSetting != null)
			{
				foreach (UserSettings csr in responseUserSetting)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "UserSettings", "UserSettingsId", csr.UserSettingsId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<UserSettings>(csr, SyncTable.UserSettings);
				}
			}

			#endregion

			#region PaymentRequests

			var responsePaymentRequests = await Db.GetPaymentRequestsNotSend(_LastSyncTime);
			if (responsePaymentRequests != null)
			{
				foreach (PaymentRequests csr in responsePaymentRequests)
				{
					var localRecord = await Db.IsNewerRecord(csr.Hash, "PaymentRequests", "PaymentRequestsId", csr.PaymentRequestsId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					await SendChangedTable<PaymentRequests>(csr, SyncTable.PaymentRequests);
				}
			}

			#endregion

			#region Files

			// The file step is wrapped in a test on the configured IP address text; when it is
			// entered, the wallet and sales queries are run a second time against the same
			// _LastSyncTime.
			if (Settings.IpAddress.ToLower() != null)
			{
				responseWalletTransactionHistory = await Db.GetWalletTransactionHistoryNotSend(_LastSyncTime);
				// Exactly one of three branches runs: wallet history rows with their files if any
				// are returned, otherwise sales data rows with their files, otherwise
				// MakeFilesToSend with no transaction.
				if (responseWalletTransactionHistory != null && responseWalletTransactionHistory.Count > 0)
				{
					foreach (WalletTransactionHistory csr in responseWalletTransactionHistory)
					{
						await SendWalletTransactionHistory(csr);
						WalletTransaction wt = await WalletHelper.GetWalletTransaction(csr.WalletTransactionId);
						await MakeFilesToSend(wt);
					}
				}
				else
				{
					responseSalesData = await Db.GetSalesDataNotSend(_LastSyncTime);
					// Both a null and an empty list fall through to the else, so the argument-less
					// MakeFilesToSend runs only when neither wallet history nor sales data came
					// back with rows.
					if (responseSalesData != null && responseSalesData.Count > 0)
						foreach (SalesData sd in responseSalesData)
						{
							await SendSalesData(sd);
							WalletTransaction wt = await WalletHelper.GetWalletTransaction(sd.WalletTransactionId);
							await MakeFilesToSend(wt);
						}
					else await MakeFilesToSend();
				}
			}

			#endregion

			// The server's sync time is fetched only after every table and file step has finished;
			// a null response leaves the stored send time unchanged.
			var responseSentTime = await SyncClient.GetLastSyncTime();
			if (responseSentTime != null)
			{
				// The send pass stores the server time under Config.LastSyncTimeSend only; it does
				// not change the _LastSyncTime field that drives the table queries.
				await Db.SetConfigItem(Config.LastSyncTimeSend, responseSentTime.LastSyncTime.ToString(Settings.DateTimeMilliSeconds));
				_IsSendingToServer = false;
			}
		}
		catch (Exception ex)
		{
			// The exception is logged through Tools.LogException and not rethrown, so the method
			// still reaches the return below.
			await Tools.LogException(_Log, ex);
			_IsSendingToServer = false;
		}
		finally
		{
			// The finally block runs on every path, including the early returns inside the try, so
			// the flag is always false once the method finishes.
			_IsSendingToServer = false;
		}

		// The only value this method ever returns is 0.
		return 0;
	}

	/// <summary>
	/// Runs the incoming pass in nearly the same table order as the send pass, but reads server
	/// data with GetChangedTable and hands each row to SendChangedTable with false. The result is
	/// always 0.
	/// </summary>
	public new async Task<int> GetRecordsToReceive()
	{
		try
		{
			// This flag is cleared on the same terms as _IsSendingToServer, so an early return or
			// a null sync-time response also clears it.
			_IsReceivingFromServer = true;
			// As in the send pass, the logged value is the fixed int.MaxValue rather than a count.
			int recordsToReceive = int.MaxValue;
			if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information)) _Log.LogInformation("{S} records left to receive", recordsToReceive);

			// With zero ticks the filter uses a fixed start date without a GMT conversion; with a
			// loaded sync time it uses _LastSyncTime converted with ToGmt. The start date differs
			// from the one the send pass uses.
			var responseChangedDate = await SyncClient.GetChangedMembers((_LastSyncTime.Ticks == 0 ? $" WHERE Changed > '{new DateTime(2023, 1, 1).ToString(Settings.DateTimeMilliSeconds)}'" : $" WHERE Changed > '{_LastSyncTime.ToGmt().ToString(Settings.DateTimeMilliSeconds)}'"));
			if (responseChangedDate != null)
			{
				foreach (MemberChangedDateResponse csr in responseChangedDate)
				{
					// The member step is the same as in the send pass: an Error ends the pass with
					// 0, Different triggers the notifications and the send, and any other result
					// skips the member.
					var localRecord = await Db.IsNewerRecord(csr.Hash, "Member", "MemberId", csr.MemberId, csr.Changed, csr.ChangedBy, csr.IdCode);
					if (localRecord.ResponseType == ResponseType.Error) return 0;
					if (localRecord.ResponseType == ResponseType.Different)
					{
						csr.Changer = await SyncClient.GetChanger(csr.ChangedBy);
						csr.Datum = Tools.DateSort(csr.Changed, OnlyDate: false);
						OnMemberSendingsHasChange.OnMemberChangedDateReceived(csr, false);
						SyncFile csFile = await AddChangedMemberPicture(csr.MemberId);
						if (csFile != null) OnMemberSendingsHasChange.OnPictureChangesSent(csr, false);
					}
					else continue;
					var response = await Db.FromServerMember(csr.MemberId);
					await SendChangedTable<Models.Member>(response, SyncTable.Member, false);
				}
			}

			#region Attendance

			// From here each block reads the server's changes for one table since _LastSyncTime; a
			// null list skips the block.
			var responseAttendance = await GetChangedTable<List<Attendance>>(SyncTable.Attendance, _LastSyncTime);
			if (responseAttendance != null)
			{
				foreach (Attendance csr in responseAttendance)
				{
					// Only rows changed after _LastSyncTime are checked, and the check can only
					// stop the pass. For example, with _LastSyncTime at 10:00, a row changed at
					// 10:05 is checked and a row changed at 09:00 is not, yet both reach
					// SendChangedTable below.
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "Attendance", "AttendanceId", csr.AttendanceId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					// This send runs for every returned row whether or not it was checked, and a
					// non-Error check result does not prevent it.
					await SendChangedTable<Attendance>(csr, SyncTable.Attendance, false);
				}
			}

			#endregion

			#region Caliber

			var ceCaliber = await GetChangedTable<List<Caliber>>(SyncTable.Caliber, _LastSyncTime);
			if (ceCaliber != null)
			{
				foreach (Caliber csr in ceCaliber)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "Caliber", "CaliberId", csr.CaliberId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<Caliber>(csr, SyncTable.Caliber, false);
				}
			}

			#endregion

			#region Caliber Types

			var ceCaliberTypes = await GetChangedTable<List<CaliberTypes>>(SyncTable.CaliberTypes, _LastSyncTime);
			if (ceCaliberTypes != null)
			{
				foreach (CaliberTypes csr in ceCaliberTypes)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "CaliberTypes", "CaliberTypesId", csr.CaliberTypesId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0; 
					}

					await SendChangedTable<CaliberTypes>(csr, SyncTable.CaliberTypes, false);
				}
			}

			#endregion

			#region Ammunition Categories

			var ceAmmunitionCategories = await GetChangedTable<List<AmmunitionCategories>>(SyncTable.AmmunitionCategories, _LastSyncTime);
			if (ceAmmunitionCategories != null)
			{
				foreach (AmmunitionCategories csr in ceAmmunitionCategories)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "AmmunitionCategories", "AmmunitionCategoriesId", csr.AmmunitionCategoriesId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<AmmunitionCategories>(csr, SyncTable.AmmunitionCategories, false);
				}
			}

			#endregion

			#region Ammunition

			var responseAmmunition = await GetChangedTable<List<Ammunition>>(SyncTable.Ammunition, _LastSyncTime);
			if (responseAmmunition != null)
			{
				foreach (Ammunition csr in responseAmmunition)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "Ammunition", "AmmunitionId", csr.AmmunitionId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0; 
					}

					await SendChangedTable<Ammunition>(csr, SyncTable.Ammunition, false);
				}
			}

			#endregion

			#region WalletTransactionHistory

			// Wallet history is received as an ordinary table with a newer-record check, unlike
			// the send pass, which pushes it through SendWalletTransactionHistory.
			var responseWalletTransactionHistory = await GetChangedTable<List<WalletTransactionHistory>>(SyncTable.WalletTransactionHistory, _LastSyncTime);
			if (responseWalletTransactionHistory != null)
			{
				foreach (WalletTransactionHistory csr in responseWalletTransactionHistory)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "WalletTransactionHistory", "WalletTransactionHistoryId", csr.WalletTransactionHistoryId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0; 
					}

					await SendChangedTable<WalletTransactionHistory>(csr, SyncTable.WalletTransactionHistory, false);
				}
			}

			#endregion

			#region SalesData History

			// The receive pass reads SalesDataHistory rather than the SalesData rows the send pass
			// pushes, and treats it like any other table.
			var responseSalesData = await GetChangedTable<List<SalesDataHistory>>(SyncTable.SalesDataHistory, _LastSyncTime);
			if (responseSalesData != null)
			{
				foreach (SalesDataHistory sd in responseSalesData)
				{
					if (sd.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(sd.Hash, "SalesDataHistory", "SalesDataHistoryId", sd.SalesDataHistoryId, sd.Changed, sd.ChangedBy, sd.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<SalesDataHistory>(sd, SyncTable.SalesDataHistory, false);
				}
			}

			#endregion

			#region Attendance History

			var responseAttendanceHistory = await GetChangedTable<List<AttendanceHistory>>(SyncTable.AttendanceHistory, _LastSyncTime);
			if (responseAttendanceHistory != null)
			{
				foreach (AttendanceHistory csr in responseAttendanceHistory)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "AttendanceHistory", "AttendanceHistoryId", csr.AttendanceHistoryId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<AttendanceHistory>(csr, SyncTable.AttendanceHistory, false);
				}
			}

			#endregion

			#region Attendance Status Type

			var responseAttendanceStatus = await GetChangedTable<List<AttendanceStatusType>>(SyncTable.AttendanceStatusTypes, _LastSyncTime);
			if (responseAttendanceStatus != null)
			{
				foreach (AttendanceStatusType csr in responseAttendanceStatus)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "AttendanceStatusType", "AttendanceStatusTypeId", csr.AttendanceStatusTypeId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<AttendanceStatusType>(csr, SyncTable.AttendanceStatusTypes, false);
				}
			}

			#endregion

			#region MemberCategories

			var responseMemberCategories = await GetChangedTable<List<MemberCategories>>(SyncTable.MemberCategories, _LastSyncTime);
			if (responseMemberCategories != null)
			{
				foreach (MemberCategories csr in responseMemberCategories)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "MemberCategories", "MemberCategoriesId", csr.MemberCategoriesId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<MemberCategories>(csr, SyncTable.MemberCategories, false);
				}
			}

			#endregion

			#region Target

			var responseTarget = await GetChangedTable<List<Target>>(SyncTable.Target, _LastSyncTime);
			if (responseTarget != null)
			{
				foreach (Target csr in responseTarget)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "Target", "TargetId", csr.TargetId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<Target>(csr, SyncTable.Target, false);
				}
			}

			#endregion

			#region Target Pictures

			var responseTargetPicture = await GetChangedTable<List<TargetPicture>>(SyncTable.TargetPicture, _LastSyncTime);
			if (responseTargetPicture != null)
			{
				foreach (TargetPicture csr in responseTargetPicture)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "TargetPicture", "TargetPictureId", csr.TargetPictureId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<TargetPicture>(csr, SyncTable.TargetPicture, false);
				}
			}

			#endregion

			#region Target Run

			var responseTargetRun = await GetChangedTable<List<TargetRun>>(SyncTable.TargetRun, _LastSyncTime);
			if (responseTargetRun != null)
			{
				foreach (TargetRun csr in responseTargetRun)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "TargetRun", "TargetRunId", csr.TargetRunId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}
					await SendChangedTable<TargetRun>(csr, SyncTable.TargetRun, false);
				}
			}

			#endregion

			#region Target Shot

			var responseTargetShot = await GetChangedTable<List<TargetShot>>(SyncTable.TargetShot, _LastSyncTime);
			if (responseTargetShot != null)
			{
				foreach (TargetShot csr in responseTargetShot)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "TargetShot", "TargetShotId", csr.TargetShotId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<TargetShot>(csr, SyncTable.TargetShot, false);
				}
			}

			#endregion

			#region WeaponCategory

			var responseWeaponCategory = await GetChangedTable<List<WeaponCategory>>(SyncTable.WeaponCategory, _LastSyncTime);
			if (responseWeaponCategory != null)
			{
				foreach (WeaponCategory csr in responseWeaponCategory)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "WeaponCategory", "WeaponCategoryId", csr.WeaponCategoryId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<WeaponCategory>(csr, SyncTable.WeaponCategory, false);
				}
			}

			#endregion

			#region WeaponType

			var responseWeaponType = await GetChangedTable<List<WeaponTypes>>(SyncTable.WeaponTypes, _LastSyncTime);
			if (responseWeaponType != null)
			{
				foreach (WeaponTypes csr in responseWeaponType)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "WeaponTypes", "WeaponTypesId", csr.WeaponTypesId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<WeaponTypes>(csr, SyncTable.WeaponTypes, false);
				}
			}
			#endregion

			#region UserTagTypes

			var responseUserTagTypes = await GetChangedTable<List<UserTagTypes>>(SyncTable.UserTagTypes, _LastSyncTime);
			if (responseUserTagTypes != null)
			{
				foreach (UserTagTypes csr in responseUserTagTypes)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "UserTagTypes", "UserTagTypesId", csr.UserTagTypesId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<UserTagTypes>(csr, SyncTable.UserTagTypes, false);
				}
			}

			#endregion

			#region UserTags

			var responseUserTags = await GetChangedTable<List<UserTags>>(SyncTable.UserTags, _LastSyncTime);
			if (responseUserTags != null)
			{
				foreach (UserTags csr in responseUserTags)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "UserTags", "UserTagsId", csr.UserTagsId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<UserTags>(csr, SyncTable.UserTags, false);
				}
			}

			#endregion

			#region Weapons

			// Weapons are fetched through WeaponsHelper.GetChangedWeapons rather than
			// GetChangedTable; the rest of the block follows the common pattern.
			var responseWeapons = await WeaponsHelper.GetChangedWeapons<List<Weapons>>(SyncTable.Weapons, _LastSyncTime);
			if (responseWeapons != null)
			{
				foreach (Weapons csr in responseWeapons)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "Weapons", "WeaponsId", csr.WeaponsId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<Weapons>(csr, SyncTable.Weapons, false);
				}
			}

			#endregion

			#region CanteenItems

			var responseCanteenItems = await GetChangedTable<List<CanteenItems>>(SyncTable.CanteenItems, _LastSyncTime);
			if (responseCanteenItems != null)
			{
				foreach (CanteenItems csr in responseCanteenItems)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "CanteenItems", "CanteenItemsId", csr.CanteenItemsId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<CanteenItems>(csr, SyncTable.CanteenItems, false);
				}
			}

			#endregion

			#region WeaponsHandoutHistory

			// Received handout history rows are saved through WeaponsHelper with true, the same
			// call the send pass uses, instead of going through SendChangedTable.
			var responseWeaponsHandoutHistory = await GetChangedTable<List<WeaponsHandoutHistory>>(SyncTable.WeaponsHandoutHistory, _LastSyncTime);
			if (responseWeaponsHandoutHistory != null)
			{
				foreach (WeaponsHandoutHistory csr in responseWeaponsHandoutHistory)
				{
					SaveWeaponHandoutHistoryResponse response = await WeaponsHelper.SaveWeaponsHandoutHistory(csr, true);
					// An Error leaves only this loop; the pass continues with the introducee
					// register.
					if (response.OperationType == OperationType.Error) break;
				}
			}

			#endregion

			#region IntroduceeRegister

			var responseIntroduceeRegister = await GetChangedTable<List<IntroduceeRegister>>(SyncTable.IntroduceeRegister, _LastSyncTime);
			if (responseIntroduceeRegister != null)
			{
				foreach (IntroduceeRegister csr in responseIntroduceeRegister)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "IntroduceeRegister", "IntroduceeRegisterId", csr.IntroduceeRegisterId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<IntroduceeRegister>(csr, SyncTable.IntroduceeRegister, false);
				}
			}

			#endregion

			#region SytarexTypes

			var responseSytarexTypes = await GetChangedTable<List<SytarexTypes>>(SyncTable.SytarexTypes, _LastSyncTime);
			if (responseSytarexTypes != null)
			{
				foreach (SytarexTypes csr in responseSytarexTypes)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "SytarexTypes", "SytarexTypesId", csr.SytarexTypesId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<SytarexTypes>(csr, SyncTable.SytarexTypes, false);
				}
			}

			#endregion

			#region SytarexCards

			var responseSytarexCards = await GetChangedTable<List<SytarexCards>>(SyncTable.SytarexCards, _LastSyncTime);
			if (responseSytarexCards != null)
			{
				foreach (SytarexCards csr in responseSytarexCards)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "SytarexCards", "SytarexCardsId", csr.SytarexCardsId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<SytarexCards>(csr, SyncTable.SytarexCards, false);
				}
			}

			#endregion

			#region SytarexResults

			var responseSytarexResults = await GetChangedTable<List<SytarexResults>>(SyncTable.SytarexResults, _LastSyncTime);
			if (responseSytarexResults != null)
			{
				foreach (SytarexResults csr in responseSytarexResults)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "SytarexResults", "SytarexResultsId", csr.SytarexResultsId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<SytarexResults>(csr, SyncTable.SytarexResults, false);
				}
			}

			#endregion

			#region Settings

			var responseSetting = await GetChangedTable<List<Setting>>(SyncTable.Setting, _LastSyncTime);
			if (responseSetting != null)
			{
				foreach (Setting csr in responseSetting)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "Setting", "SettingId", csr.SettingId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<Setting>(csr, SyncTable.Setting, false);
				}
			}

			#endregion

			#region UserSettings

			var responseUserSetting = await GetChangedTable<List<UserSettings>>(SyncTable.UserSettings, _LastSyncTime);
			if (responseUserSetting != null)
			{
				foreach (UserSettings csr in responseUserSetting)
				{
					if (csr.Changed > _LastSyncTime)
					{
						var localRecord = await Db.IsNewerRecord(csr.Hash, "UserSettings", "UserSettingsId", csr.UserSettingsId, csr.Changed, csr.ChangedBy, csr.IdCode);
						if (localRecord.ResponseType == ResponseType.Error) return 0;
					}

					await SendChangedTable<UserSettings>(csr, SyncTable.UserSettings, false);
				}
			}

			#endregion

			#region PaymentRequests

			// The nested condition below tests the same comparison twice, so a row is checked
			// exactly when it changed after _LastSyncTime, as in the other blocks.
			var responsePaymentRequests = await GetChangedTable<List<PaymentRequests>>(SyncTable.PaymentRequests, _LastSyncTime);
			if (responsePaymentRequests != null)
			{
				foreach (PaymentRequests csr in responsePaymentRequests)
				{
					if (csr.Changed > _LastSyncTime)
						if (csr.Changed > _LastSyncTime)
						{
							var localRecord = await Db.IsNewerRecord(csr.Hash, "PaymentRequests", "PaymentRequestsId", csr.PaymentRequestsId, csr.Changed, csr.ChangedBy, csr.IdCode);
							if (localRecord.ResponseType == ResponseType.Error) return 0;
						}

					// The send statement sits outside both conditions and runs for every returned
					// payment request.
					await SendChangedTable<PaymentRequests>(csr, SyncTable.PaymentRequests, false);
				}
			}

			#endregion

			#region Files

			// File retrieval is started without await, so the code below can run before it
			// finishes, and any exception it raises later is not caught by this try block.
			GetFilesFromServer();

			#endregion

			// A null sync-time response leaves _LastSyncTime and the stored config unchanged, so
			// the next pass queries from the same point again.
			var responseSentTime = await SyncClient.GetLastSyncTime();
			if (responseSentTime != null)
			{
				// Socket records are requested and a ChangeMessage naming "SettingService" is
				// broadcast through the default WeakReferenceMessenger before the new sync time is
				// saved; if either step throws, _LastSyncTime is not advanced.
				await SocketClient.GetRecords(0);
				WeakReferenceMessenger.Default.Send(new ChangeMessage("SettingService"));
				// The field is updated before the config write, so if SetConfigItem throws, the
				// in-memory sync time has moved on while the stored Config.LastSyncTime still
				// holds the old value.
				this._LastSyncTime = responseSentTime.LastSyncTime;
				await Db.SetConfigItem(Config.LastSyncTime, responseSentTime.LastSyncTime.ToString(Settings.DateTimeMilliSeconds));
				_IsReceivingFromServer = false;
			}
		}
		catch (Exception ex)
		{
			// Errors are logged and swallowed here as in the send pass, and the method still
			// returns 0.
			await Tools.LogException(_Log, ex);
			_IsReceivingFromServer = false;
		}
		finally
		{
			// Runs on every exit path, early returns included, so the receiving flag is always
			// cleared when the method ends.
			_IsReceivingFromServer = false;
		}

		// As with GetRecordsToSend, 0 is the only result, whatever happened during the pass.
		return 0;
	}
}
