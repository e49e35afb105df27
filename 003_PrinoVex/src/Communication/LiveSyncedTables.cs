/*
 * Defines the fixed list of tables that the live sync walks, each with a name, model type,
 * availability and three operation flags. The connect handler in LiveSyncServer starts one task
 * per entry in list order and also checks the list for certain names before clearing UpdateQueue.
 * The add-items handler looks up the last entry with a matching name.
 */
using PrinoVex.Database.Models;
using PrinoVex.Database.Models.DTO;

namespace PrinoVex.Communication
{
	/// <summary>
	/// Availability class stored on each table; the list uses OnlyWithApp, Online, NotSynced and
	/// OnlyOffline.
	/// </summary>
	public enum TableAvailability
	{
		Offline,
		Online,
		OnlyWithApp,
		OnlyOffline,
		NotSynced,
		NotLiveSynced
	}

	public class LiveSyncedTables
	{
		/// <summary>
		/// Columns are name, availability, model type, OnlyInsert, OnlyUpdate, OnlyDelete.
		/// Attendance, SaveWeaponHandoutHistory and CategoryWeaponRangeControl each appear twice,
		/// so per-entry processing sees them twice. FindLast returns the later entry, e.g.
		/// CategoryWeaponRangeControl resolves to its Online entry rather than OnlyWithApp.
		/// </summary>
		public static List<LiveSyncedTable> AllTables { get; } =
		[
			new("CategoryWeaponRangeControl",	TableAvailability.OnlyWithApp,	typeof(CategoryWeaponRangeControl),	false,	false,	false),
			new("SytarexCards",						TableAvailability.OnlyWithApp,	typeof(SytarexCards),				true,	false,	false),
			new("SytarexResults",					TableAvailability.OnlyWithApp,	typeof(SytarexResults),				false,	false,	false),
			new("SytarexTypes",						TableAvailability.OnlyWithApp,	typeof(SytarexTypes),				false,	false,	false),

			new("ShooterDataModel",				TableAvailability.Online,		typeof(ShooterDataModel),		false,	false,	false),
			new("MemberCategories",				TableAvailability.Online,		typeof(MemberCategories),		false,	false,	false),
			new("Attendance",					TableAvailability.Online,		typeof(Attendance),				true,	false,	false),
			new("Caliber",						TableAvailability.Online,		typeof(Caliber),				false,	false,	false),
			new("WeaponCategory",				TableAvailability.Online,		typeof(WeaponCategory),			false,	false,	false),
			new("WeaponTypes",					TableAvailability.Online,		typeof(WeaponTypes),			false,	false,	false),
			new("AttendanceStatusType",			TableAvailability.Online,		typeof(AttendanceStatusType),	false,	false,	false),
			new("CaliberTypes",					TableAvailability.Online,		typeof(CaliberTypes),			false,	false,	false),
			new("Ammunition",					TableAvailability.Online,		typeof(Ammunition),				false,	false,	false),
			new("AmmunitionCategories",			TableAvailability.Online,		typeof(AmmunitionCategories),	false,	false,	false),
			new("IntroduceeRegister",			TableAvailability.Online,		typeof(IntroduceeRegister),		true,	false,	false),
			new("CanteenItems",					TableAvailability.Online,		typeof(CanteenItems),			true,	false,	false),
			new("UserRoles",					TableAvailability.Online,		typeof(UserRoles),				false,	false,	false),
			new("CategoryWeaponRangeControl",	TableAvailability.Online,		typeof(CategoryWeaponRangeControl),	false,	false,	false),
			new("Wallet",						TableAvailability.Online,		typeof(Wallet),					false,	false,	false),
			new("WalletTransactionHistory",		TableAvailability.Online,		typeof(WalletTransactionHistory),true,	false,	false),
			new("SaveWeaponHandoutHistory",		TableAvailability.Online,		typeof(SaveWeaponHandoutHistory),true,	false,	false),
			new("Attendance",					TableAvailability.Online,		typeof(Attendance),				true,	false,	false),
			new("AttendanceHistory",			TableAvailability.Online,		typeof(AttendanceHistory),		true,	false,	false),
			new("Target",						TableAvailability.Online,		typeof(Target),					false,	false,	false),
			new("SalesDataHistory",				TableAvailability.Online,		typeof(SalesDataHistory),		true,	false,	false),
			new("SaveWeaponHandoutHistory",		TableAvailability.Online,		typeof(SaveWeaponHandoutHistory),true,	false,	false),
			new("UserTags",						TableAvailability.Online,		typeof(UserTags),				false,	false,	false),
			new("UserTagTypes",					TableAvailability.OnlyWithApp,	typeof(UserTagTypes),			false,	false,	false),
			new("Setting",						TableAvailability.Online,		typeof(Setting),				false,	false,	false),
			new("UserSettings",					TableAvailability.Online,		typeof(UserSettings),			false,	false,	false),
			new("PdfResult",					TableAvailability.NotSynced,	typeof(PrinoVex.Models.PdfResult),	false,	false,	false),
			new("UpdateQueue",					TableAvailability.OnlyOffline,	typeof(UpdateQueue),			false,	false,	false),

		];
	}

	/// <summary>
	/// Read-only description of one synced table; every value is fixed by the constructor.
	/// </summary>
	public class LiveSyncedTable
	{
		public string Name { get; }
		public Type Type { get; }
		public TableAvailability Availability { get; }
		/// <summary>
		/// True for eight listed tables, including all six that PrepareDelete archives; OnlyUpdate
		/// and OnlyDelete are false for every entry.
		/// </summary>
		public bool OnlyInsert { get; }
		public bool OnlyUpdate { get; }
		public bool OnlyDelete { get; }

		/// <summary>
		/// The constructor takes availability before type, unlike the property order, and the
		/// AllTables rows follow the constructor order.
		/// </summary>
		public LiveSyncedTable(string name, TableAvailability availability, Type type, bool onlyInsert, bool onlyUpdate, bool onlyDelete)
		{
			Name = name;
			Type = type;
			Availability = availability;
			OnlyInsert = onlyInsert;
			OnlyUpdate = onlyUpdate;
			OnlyDelete = onlyDelete;
		}
	}
}
