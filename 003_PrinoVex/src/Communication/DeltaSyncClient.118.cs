/*
 * Fetches changed member data from the server and writes it into the local database. The current
 * app version is posted to the shooters endpoint, and the reply is checked in order: the response
 * itself, the server's error flag, whether the FTP server is online, and then the required
 * member-data sections. Only after all of these pass are the shooter data saved and the delta
 * tables applied through ApplyDeltaDataToDb. Every failure is returned as false together with a
 * single-entry list whose entry has HasError set and a message explaining why.
 */
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Resources.Localization;
using System.Net;

namespace PrinoVex.Communication;
partial class DeltaSyncClient : SyncClient, IClient
{
	/// <summary>
	/// On success the tuple comes straight from ApplyDeltaDataToDb.ApllyDeltaTable. Every early
	/// exit returns false with one error entry, so callers can read the first list item for the
	/// message.
	/// </summary>
	public async Task<(bool success, List<MemberChangedDateResponse> response)> GetMemberDeltaAsync(
		WeaponRepository weaponRepository,
		AttendanceRepository attendanceRepository,
		CaliberRepository caliberRepository,
		AmmunitionCategoriesRepository ammorepository,
		AmmunitionRepository ammunitionRepository,
		CanteenHistoryRepository canteenHistory,
		SalesHistoryRepository salesHistoryRepository,
		AttendanceHistoryRepository attendanceHistory,
		AttendanceStatusTypeRepository attendanceStatusType,
		MemberCategoriesRepository catRepo,
		TargetRepository targetRepo,
		UserTagRepository usertagrepo,
		WeaponCategoryRepository weaponCategoriesRepo,
		WeaponsHandoutHistoryRepository weaponHandoutHistory,
		WeaponTypeRepository weaponTypes,
		WalletTransactionHistoryRepository walletTransaction,
		SytarexTypesRepository icctypesRepo,
		SytarexCardsRepository icccardRepo,
		SytarexResultsRepository iccresultRepository,
		SettingsRepository setting,
		UserSettingsRepository usersetting)
	{
		// Any exception from the request or the FTP check lands in the outer catch, where the
		// exception text is appended to a fixed upload error message.
		try
		{
			// Ophalen van de applicatieversie via General.GetVersion
			string applicatieversie = General.GetVersion();

			// Haal de nieuwe shooterdata op tegen de meegegeven versie
			(HttpStatusCode statusCode, ServerMemberResponse response) = await Post<ServerMemberResponse, ServerMemberDataRequest>("api/shooters/getshooters", new ServerMemberDataRequest
			{

				AppVersion = applicatieversie,
			});

			// A missing response or missing Data gets the generic contact-server message.
			if (response?.Data is null)
			{
				return (false, [new MemberChangedDateResponse
				{
					HasError = true,
					Message = Messages.server_err_contact
				}]);
			}

			// Controleer op een error
			if (response.HasError)
			{
				// The server's own message is used when it sends one, with the delta-sync message
				// as a fallback.
				return (false, [new MemberChangedDateResponse
				{
					HasError = true,
					Message = response.Message ?? Messages.syncservice_delta_sync_error
				}]);
			}

			// Haal de status van de FTP server op
			(bool ftpServerOnline, bool _) = await GetFTPServerStatus();

			// Maak af als de FTP server offline is
			if (!ftpServerOnline)
			{
				// The second value from GetFTPServerStatus is discarded, and only the online flag
				// decides whether to go on.
				return (false, [new MemberChangedDateResponse
				{
					HasError = true,
					Message = Messages.syncservice_ftp_error
				}]);
			}


			StringMemberData? shooterData = response.Data.StringMemberData;

			// Introducee, WeaponHandOutHistory, SellHistory and WalletTransactionsHistory must all
			// be present. If any one is null, the method stops before writing anything to the
			// database.
			if (response is null ||
				shooterData is null||
				shooterData.Introducee is null ||
				shooterData.WeaponHandOutHistory is null ||
				shooterData.SellHistory is null ||
				shooterData.WalletTransactionsHistory is null
				)
			{
				return (false, [new MemberChangedDateResponse
				{
					HasError = true,
					Message = Messages.server_err_contact
				}]);
			}


			ApplyDeltaDataToDb applyDeltaData = new ApplyDeltaDataToDb();
			#region Apply To DB
			try
			{
				// Shooter data is saved before the tables are applied, so an exception here skips
				// ApllyDeltaTable entirely.
				await SaveShooterData(response.Data.StringMemberData, true);
				return await Task.FromResult(applyDeltaData.ApllyDeltaTable(response.Data,
					weaponRepository,
					attendanceRepository,
					caliberRepository,
					ammorepository,
					ammunitionRepository,
					salesHistoryRepository,
					walletTransaction,
					attendanceHistory,
					attendanceStatusType,
					catRepo,
					targetRepo,
					usertagrepo,
					usertagrepo,
					weaponCategoriesRepo,
					weaponTypes,
					usertagrepo,
					weaponRepository,
					canteenHistory,
					weaponHandoutHistory, 
					weaponHandoutHistory,
					shooterRepo,
					icctypesRepo,
					icccardRepo,
					iccresultRepository,
					setting,
					usersetting));

			}
			catch (Exception ex)
			{
				// Unlike the outer catch, this one returns the exception message with no prefix.
				return (false, [new MemberChangedDateResponse
				{
					HasError = true,
					Message = ex.Message
				}]);
			}
			#endregion
		}
		catch (Exception ex)
		{
			return (false, [new MemberChangedDateResponse
			{
				HasError = true,
				Message = Messages.syncservice_app_update_upload_error + ": " + ex.Message
			}]);
		}
	}
}
