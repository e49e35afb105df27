/*
 * Pushes locally changed records of many kinds to a server and pulls changed members back. Most
 * methods read rows changed since lastSync from the local Database and ask the server through
 * IsNewerRecord for its changed date of each row. A single-row save command is sent only when the
 * local copy is newer. The successful per-row results' TransactionIDs then go to
 * CommandHelper.DetermineCommand with a distinct number and the current UTC time.
 * OnOverallProgressChanged fires after each saved row and each accepted batch.
 * SyncWeaponHandoutHistory instead sends rows one by one and updates each locally, and SyncMembers
 * writes server members into the local database.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Model;
using System.Diagnostics;
using User = PrinoVex.Database.Models.User;

namespace PrinoVex.Communication;

/// <summary>
/// No fields are declared in this class body, so the Sync methods share no state here beyond their
/// calls to OnOverallProgressChanged, IsNewerRecord, Database.Database and ErrorHandler.
/// </summary>
internal class DeltaSyncClient : SyncClient, IClient
{
	/// <summary>
	/// Pushes user settings changed after lastSync. Unlike most of the other kinds, it keys the
	/// server lookup on MemberId rather than ID, and it passes 5 to DetermineCommand.
	/// </summary>
	private async Task SyncUserSettings(DateTime lastSync)
	{
		// Reading is outside any try block, so a failure while loading local rows reaches the
		// caller instead of being logged.
		var changedRecords = await Database.Database.GetUserSettings(lastSync);

		// An empty result returns before any server call and before DetermineCommand, so no
		// progress event is raised at all.
		if (changedRecords.Count <= 0)
			return;

		// Select with an async lambda only builds the sequence. The per-row requests start when
		// Task.WhenAll enumerates it below, so all rows are checked and sent concurrently rather
		// than one after another.
		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				// SpecifyKind relabels the value as UTC without shifting it: 10:00 stored as
				// Unspecified is sent as 10:00 UTC, not converted from local time. The list holds
				// one ID, so Data[0] below is the server's answer for this row.
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.MemberId }, DateTime.SpecifyKind(record.ChangedDate, DateTimeKind.Utc));

				// The row is sent only when the server's date is strictly older. DateTime
				// comparison looks at ticks and ignores Kind, so the relabelling above does not
				// change the outcome. Example: server 09:00 and local 10:00 saves, while server
				// 10:00 and local 10:00 falls to the next branch.
				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
				{
					// The command carries just this one row, so each changed row costs two server
					// round trips, one for the date check and one for the save.
					var response = await new SaveUserSettingsCommand(new List<UserSettings>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					// This branch is taken when the server copy is equal or newer, which counts
					// as success without anything being sent.
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				// Any exception from the check or the save is logged here and turns into the
				// failed result below. This includes indexing an empty Data list. Because of this,
				// Task.WhenAll never faults because of one row.
				ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
			}

			// Reached when the check response is not initialized, or when the save returned null
			// or was unsuccessful. Such rows are left out of the list given to DetermineCommand.
			return new DbResult(false);
		});

		// The results array keeps the order of changedRecords, one DbResult per row.
		var results = await Task.WhenAll(tasks);

		// Only successful results contribute a TransactionID, so if every row failed an empty list
		// is still passed. The UTC timestamp is taken after all rows have finished.
		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 5, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			// Second kind of progress event, raised once for the batch on top of one per saved
			// row.
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Same check-then-save flow for wallet transaction history, keyed by ID, with the date
	/// relabelled as UTC and 6 passed to DetermineCommand.
	/// </summary>
	private async Task SyncWalletTransactionHistory(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetWalletTransactionHistoryAsync(lastSync);

		if (changedRecords.Count <= 0)
			return;

		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				// The row's own ID, not a member id, is the key sent to IsNewerRecord for this
				// kind.
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, DateTime.SpecifyKind(record.ChangedDate, DateTimeKind.Utc));

				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
				{
					var response = await new SaveWalletTransactionHistoryCommand(new List<WalletTransactionHistory>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					// An equal or newer server copy counts as done, so this row still appears
					// among the successful results passed on below.
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
			}

			return new DbResult(false);
		});

		var results = await Task.WhenAll(tasks);

		// The number 6 sets this batch apart from the other kinds in the DetermineCommand call.
		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 6, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Pushes sales data history rows changed after lastSync, keyed by ID with the UTC relabelling,
	/// and passes 7 to DetermineCommand.
	/// </summary>
	private async Task SyncSalesDataHistory(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetSalesDataHistoryAsync(lastSync);

		if (changedRecords.Count <= 0)
			return;

		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, DateTime.SpecifyKind(record.ChangedDate, DateTimeKind.Utc));

				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
				{
					// Only the newer local row is sent; an uninitialized check response skips the
					// save and yields a failed result.
					var response = await new SaveSalesDataHistoryCommand(new List<SalesDataHistory>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
			}

			return new DbResult(false);
		});

		var results = await Task.WhenAll(tasks);

		// The number 7 identifies this batch to DetermineCommand.
		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 7, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Attendance history is pushed the same way, but ChangedDate goes to IsNewerRecord without
	/// SpecifyKind, so the value is sent with whatever Kind it was loaded with. Passes 8.
	/// </summary>
	private async Task SyncAttendanceHistory(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetAttendanceHistoryAsync(lastSync);

		if (changedRecords.Count <= 0)
			return;

		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				// No UTC relabelling here, unlike the kinds above. The later comparison is
				// unaffected, since it ignores Kind.
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, record.ChangedDate);

				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
				{
					var response = await new SaveAttendanceHistoryCommand(new List<AttendanceHistory>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
			}

			return new DbResult(false);
		});

		var results = await Task.WhenAll(tasks);

		// The number 8 identifies this batch to DetermineCommand.
		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 8, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Pushes attendance status types keyed by ID, sending ChangedDate unrelabelled and passing 9
	/// to DetermineCommand.
	/// </summary>
	private async Task SyncAttendanceStatusType(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetAttendanceStatusTypesAsync(lastSync);

		if (changedRecords.Count <= 0)
			return;

		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, record.ChangedDate);

				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
				{
					// Each save wraps a single status type in a new list, so a failure affects
					// only this row's result.
					var response = await new SaveAttendanceStatusTypeCommand(new List<AttendanceStatusType>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
			}

			return new DbResult(false);
		});

		var results = await Task.WhenAll(tasks);

		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 9, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Pushes member categories keyed by ID, without UTC relabelling, and passes 10 to
	/// DetermineCommand.
	/// </summary>
	private async Task SyncMemberCategories(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetMemberCategories(lastSync);

		if (changedRecords.Count <= 0)
			return;

		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, record.ChangedDate);

				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
				{
					// The save runs only after the server reported an older date for this
					// category.
					var response = await new SaveMemberCategoryCommand(new List<MemberCategories>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
			}

			return new DbResult(false);
		});

		var results = await Task.WhenAll(tasks);

		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 10, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Pushes targets keyed by ID, without UTC relabelling, and passes 11 to DetermineCommand.
	/// </summary>
	private async Task SyncTargets(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetTargetsAsync(lastSync);

		if (changedRecords.Count <= 0)
			return;

		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, record.ChangedDate);

				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
				{
					var response = await new SaveTargetCommand(new List<Target>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
			}

			return new DbResult(false);
		});

		var results = await Task.WhenAll(tasks);

		// The number 11 identifies this batch to DetermineCommand.
		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 11, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Pushes user roles keyed by ID, without UTC relabelling, and passes 12 to DetermineCommand.
	/// </summary>
	private async Task SyncUserRoles(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetUserRolesAsync(lastSync);

		if (changedRecords.Count <= 0)
			return;

		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, record.ChangedDate);

				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
				{
					var response = await new SaveUserRoleCommand(new List<UserRoles>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
			}

			return new DbResult(false);
		});

		var results = await Task.WhenAll(tasks);

		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 12, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Pushes weapon categories keyed by ID, without UTC relabelling, and passes 13 to
	/// DetermineCommand.
	/// </summary>
	private async Task SyncWeaponCategory(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetWeaponCategoriesAsync(lastSync);

		if (changedRecords.Count <= 0)
			return;

		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, record.ChangedDate);

				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
				{
					var response = await new SaveWeaponCategoryCommand(new List<WeaponCategory>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
			}

			return new DbResult(false);
		});

		var results = await Task.WhenAll(tasks);

		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 13, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Pushes weapon types keyed by ID, without UTC relabelling, and passes 14 to DetermineCommand.
	/// </summary>
	private async Task SyncWeaponType(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetWeaponTypesAsync(lastSync);

		if (changedRecords.Count <= 0)
			return;

		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, record.ChangedDate);

				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
				{
					var response = await new SaveWeaponTypeCommand(new List<WeaponTypes>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
			}

			return new DbResult(false);
		});

		var results = await Task.WhenAll(tasks);

		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 14, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Pushes caliber types keyed by ID, without UTC relabelling, and passes 16 to
	/// DetermineCommand.
	/// </summary>
	private async Task SyncCaliberTypes(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetCaliberTypesAsync(lastSync);

		if (changedRecords.Count <= 0)
			return;

		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, record.ChangedDate);

				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
				{
					var response = await new SaveCaliberTypeCommand(new List<CaliberTypes>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
			}

			return new DbResult(false);
		});

		var results = await Task.WhenAll(tasks);

		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 16, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Pushes calibers keyed by ID, without UTC relabelling, and passes 17 to DetermineCommand.
	/// </summary>
	private async Task SyncCaliber(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetCalibersAsync(lastSync);

		if (changedRecords.Count <= 0)
			return;

		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, record.ChangedDate);

				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
				{
					var response = await new SaveCaliberCommand(new List<Caliber>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
			}

			return new DbResult(false);
		});

		var results = await Task.WhenAll(tasks);

		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 17, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Pushes ammunition categories keyed by ID, without UTC relabelling, and passes 18 to
	/// DetermineCommand.
	/// </summary>
	private async Task SyncAmmunitionCategory(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetAmmunitionCategoriesAsync(lastSync);

		if (changedRecords.Count <= 0)
			return;

		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, record.ChangedDate);

				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
				{
					var response = await new SaveAmmunitionCategoryCommand(new List<AmmunitionCategories>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
			}

			return new DbResult(false);
		});

		var results = await Task.WhenAll(tasks);

		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 18, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Pushes ammunition rows keyed by ID, without UTC relabelling, and passes 19 to
	/// DetermineCommand.
	/// </summary>
	private async Task SyncAmmunition(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetAmmunitionsAsync(lastSync);

		if (changedRecords.Count <= 0)
			return;

		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, record.ChangedDate);

				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
				{
					var response = await new SaveAmmunitionCommand(new List<Ammunition>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
			}

			return new DbResult(false);
		});

		var results = await Task.WhenAll(tasks);

		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 19, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Pushes weapons keyed by ID, without UTC relabelling, and passes 20 to DetermineCommand. It
	/// is the only kind filtered before sending.
	/// </summary>
	private async Task SyncWeapons(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetWeaponsAsync(lastSync);
		// Inactive weapons are dropped before the count check. If every changed weapon is
		// inactive, the method returns without any server call or progress event.
		changedRecords = changedRecords.Where(x => x.IsActive).ToList();

		if (changedRecords.Count <= 0)
			return;

		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, record.ChangedDate);

				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
				{
					var response = await new SaveWeaponCommand(new List<Weapons>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				ErrorHandler.AddLog($"* Syncing Wapons: {e?.Message} ({e?.StackTrace})");
			}

			return new DbResult(false);
		});

		var results = await Task.WhenAll(tasks);

		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 20, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Pushes canteen items keyed by ID with the UTC relabelling and passes 21 to DetermineCommand.
	/// </summary>
	private async Task SyncCanteenItems(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetCanteenItems(lastSync);

		if (changedRecords.Count <= 0)
			return;

		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, DateTime.SpecifyKind(record.ChangedDate, DateTimeKind.Utc));

				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
				{
					var response = await new SaveCanteenItemCommand(new List<CanteenItems>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
			}

			return new DbResult(false);
		});

		var results = await Task.WhenAll(tasks);

		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 21, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Unlike the other kinds, handout history skips the server date check and DetermineCommand. It
	/// sends each changed row in turn and then records it locally.
	/// </summary>
	private async Task SyncWeaponHandoutHistory(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetAllWeaponsHandoutHistory(lastSync);

		try
		{
			// The foreach awaits each save before starting the next, so rows go out strictly in
			// the order returned. An empty list simply runs no iterations.
			foreach (var record in changedRecords)
			{
				var response = await new SaveWeaponHandoutHistoryCommand(new List<WeaponsHandoutHistory>() { record }).ExecuteAsync();

				if (response != null && response.IsSuccessful)
				{
					// The local update runs only after the server accepted the row. A row the
					// server rejects is left as it was locally.
					DbResult result = await Database.Database.UpdateWeaponsHandoutHistory(record);

					if (result.IsSuccessful)
					{
						// Progress is raised only when both the server save and the local update
						// succeeded.
						OnOverallProgressChanged();
					}
				}
			}
		}
		catch (Exception e)
		{
			// One try encloses the whole loop, so the first exception stops all remaining rows.
			// Rows already handled stay saved.
			ErrorHandler.AddLog($"* Syncing WeaponHandoutHistory: {e?.Message} ({e?.StackTrace})");
		}
	}

	/// <summary>
	/// Pushes introducee register rows keyed by ID with the UTC relabelling and passes 22 to
	/// DetermineCommand.
	/// </summary>
	private async Task SyncIntroduceeRegister(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetIntroduceeRegister(lastSync);

		if (changedRecords.Count <= 0)
			return;

		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, DateTime.SpecifyKind(record.ChangedDate, DateTimeKind.Utc));

				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
				{
					var response = await new SaveIntroduceeRegisterCommand(new List<IntroduceeRegister>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
			}

			return new DbResult(false);
		});

		var results = await Task.WhenAll(tasks);

		// The number 22 identifies this batch to DetermineCommand.
		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 22, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Pushes SytarexTypes rows keyed by ID with the UTC relabelling and passes 23 to
	/// DetermineCommand.
	/// </summary>
	private async Task SyncSytarexType(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetSytarexType(lastSync);

		if (changedRecords.Count <= 0)
			return;

		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, DateTime.SpecifyKind(record.ChangedDate, DateTimeKind.Utc));

				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
				{
					var response = await new SaveSytarexTypeCommand(new List<SytarexTypes>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
			}

			return new DbResult(false);
		});

		var results = await Task.WhenAll(tasks);

		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 23, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Pushes SytarexCards rows keyed by ID with the UTC relabelling and passes 24 to
	/// DetermineCommand. The whole body is wrapped in an outer try.
	/// </summary>
	private async Task SyncSytarexCard(DateTime lastSync)
	{
		// The outer try also catches failures from loading local rows, from Task.WhenAll and from
		// DetermineCommand, logging them instead of letting them reach the caller.
		try
		{
			var changedRecords = await Database.Database.GetISytarexCards(lastSync);

			if (changedRecords.Count <= 0)
				return;

			var tasks = changedRecords.Select(async record =>
			{
				try
				{
					var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, DateTime.SpecifyKind(record.ChangedDate, DateTimeKind.Utc));

					if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
					{
						var response = await new SaveSytarexCardCommand(new List<SytarexCards>() { record }).ExecuteAsync();

						if (response != null && response.IsSuccessful)
						{
							OnOverallProgressChanged();
							return new DbResult(true);
						}
					}
					else if (changedDateResponse.isInitialized())
					{
						return new DbResult(true);
					}
				}
				catch (Exception e)
				{
					ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
				}

				return new DbResult(false);
			});

			var results = await Task.WhenAll(tasks);
			var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 24, DateTime.UtcNow);
			// Debug.WriteLine is compiled only into builds with DEBUG defined, so this trace never
			// appears in release builds.
			Debug.WriteLine($"end sync sytarex ", "INFO");

			if (save != null && save.IsSuccessful)
			{
				OnOverallProgressChanged();
			}
		}
		catch (Exception e)
		{
			ErrorHandler.AddLog($"* Syncing WeaponHandoutHistory: {e?.Message} ({e?.StackTrace})");
		}
	}

	/// <summary>
	/// Pushes SytarexResults rows keyed by ID with the UTC relabelling and passes 25 to
	/// DetermineCommand. It uses the same outer try as the card sync.
	/// </summary>
	private async Task SyncSytarexResult(DateTime lastSync)
	{
		try
		{
			var changedRecords = await Database.Database.GetISytarexResults(lastSync);

			if (changedRecords.Count <= 0)
				return;

			var tasks = changedRecords.Select(async record =>
			{
				try
				{
					var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, DateTime.SpecifyKind(record.ChangedDate, DateTimeKind.Utc));

					if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
					{
						var response = await new SaveSytarexResultCommand(new List<SytarexResults>() { record }).ExecuteAsync();

						if (response != null && response.IsSuccessful)
						{
							OnOverallProgressChanged();
							return new DbResult(true);
						}
					}
					else if (changedDateResponse.isInitialized())
					{
						return new DbResult(true);
					}
				}
				catch (Exception e)
				{
					ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
				}

				return new DbResult(false);
			});

			var results = await Task.WhenAll(tasks);
			var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 25, DateTime.UtcNow);
			// Same debug-only trace text as the card sync, so the two are not told apart in the
			// output.
			Debug.WriteLine($"end sync sytarex ", "INFO");

			if (save != null && save.IsSuccessful)
			{
				OnOverallProgressChanged();
			}
		}
		catch (Exception e)
		{
			ErrorHandler.AddLog($"* Syncing WeaponHandoutHistory: {e?.Message} ({e?.StackTrace})");
		}
	}

	/// <summary>
	/// Pushes settings keyed by MemberId, without UTC relabelling, and passes 27 to
	/// DetermineCommand.
	/// </summary>
	private async Task SyncSettings(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetSettings(lastSync);

		if (changedRecords.Count <= 0)
			return;

		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				// As with user settings, the lookup key is MemberId, so the server's answer is
				// about that member's id rather than a row ID.
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.MemberId }, record.ChangedDate);

				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate < record.ChangedDate)
				{
					var response = await new SaveSettingCommand(new List<Setting>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				ErrorHandler.AddLog($"* Syncing Setting: {e?.Message} ({e?.StackTrace})");
			}

			return new DbResult(false);
		});

		var results = await Task.WhenAll(tasks);
		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 27, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Pushes changed attendances keyed by ID with the UTC relabelling and passes 1 to
	/// DetermineCommand.
	/// </summary>
	private async Task SyncAttendances(DateTime lastSync)
	{
		var changedRecords = await Database.Database.GetChangedAttendancesAsync(lastSync);

		if (changedRecords.Count <= 0)
			return;

		var tasks = changedRecords.Select(async record =>
		{
			try
			{
				var changedDateResponse = await IsNewerRecord(new List<Guid> { record.ID }, DateTime.SpecifyKind(record.ChangedDate, DateTimeKind.Utc));

				// Both dates are read through .Value, so a missing date on either side throws
				// InvalidOperationException. The catch below turns that into a failed result for
				// the row.
				if (changedDateResponse.isInitialized() && changedDateResponse.Data[0].ChangedDate.Value < record.ChangedDate.Value)
				{
					var response = await new SaveAttendanceCommand(new List<Attendance>() { record }).ExecuteAsync();

					if (response != null && response.IsSuccessful)
					{
						OnOverallProgressChanged();
						return new DbResult(true);
					}
				}
				else if (changedDateResponse.isInitialized())
				{
					return new DbResult(true);
				}
			}
			catch (Exception e)
			{
				ErrorHandler.AddLog($"* Syncing Country: {e?.Message} ({e?.StackTrace})");
			}

			return new DbResult(false);
		});

		var results = await Task.WhenAll(tasks);
		// The number 1 identifies this batch to DetermineCommand.
		var save = await new CommandHelper().DetermineCommand(results.Where(i => i.IsSuccessful).Select(i => i.TransactionID).ToList(), 1, DateTime.UtcNow);

		if (save != null && save.IsSuccessful)
		{
			OnOverallProgressChanged();
		}
	}

	/// <summary>
	/// Runs in the opposite direction from the other methods: members changed since lastSync are
	/// fetched from the server and written into the local database.
	/// </summary>
	private async Task SyncMembers(DateTime lastSync)
	{
		// A single command call fetches the members; only what this call returns is stored.
		var changedRecords = await new SyncAllMembersCommand(lastSync, 0, 100, true).ExecuteAsync();

		// A null, unsuccessful or data-less response ends the sync silently, with no log entry and
		// no progress event.
		if (changedRecords == null || changedRecords.IsSuccessful == false || changedRecords.Data == null)
		{
			return;
		}

		foreach (var item in changedRecords.Data)
		{
			// Empty passwords are replaced with null before storing, so the local write receives
			// null rather than an empty string for those members.
			if (item.Password == "")
			{
				item.Password = null;
			}
		}

		// An empty list skips the local write, so progress is raised only when at least one member
		// was stored successfully.
		if (changedRecords.Data?.Count > 0)
		{
			// All fetched members go to the local database in one call, and its single result
			// decides whether progress is reported.
			DbResult result = await Database.Database.SyncMembers(changedRecords.Data);

			if (result.IsSuccessful)
			{
				OnOverallProgressChanged();
			}
		}
	}
}
