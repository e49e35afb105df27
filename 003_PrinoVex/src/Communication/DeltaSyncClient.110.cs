using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using PrinoVex;
using NewRelic.Api.Agent;
using PrinoVex.Database;
using Microsoft.Maui.Controls;
using PrinoVex.Database.Models;
using PrinoVex.BaseClasses;
using PrinoVex.Communication.Models;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace PrinoVex.Communication
{
	internal partial class DeltaSyncClient : SyncClient, IClient
	{
		/// <summary>
		/// Returns local member changes for the same pair of sync stamps that the central member
		/// request sends, so the two lists can be compared.
		/// </summary>
		[Trace]
		public async Task<List<MemberChangedDateResponse>> GetNewLocalMemberChanges(DateTime pcLastSyncedLocalDateTime, DateTime pcLastSyncedCentralDateTime)
		{
			// This reads the local database only and makes no network call, unlike the central
			// methods that follow.
			DatabaseHelper oDb = new();
			return await oDb.GetNewLocalMemberChanges(pcLastSyncedLocalDateTime, pcLastSyncedCentralDateTime);
		}

		/// <summary>
		/// Gets all members changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedLocalDateTime">The LastSynced datetime member in table Setting with settingid=1.</param>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=2.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<MemberChangedDateResponse>?> GetNewCentralMemberChanges(DateTime pcLastSyncedLocalDateTime, DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			// This empty list is what callers get back on any exception, never null. A successful
			// call can still return null, see below.
			List<MemberChangedDateResponse>? response = new List<MemberChangedDateResponse>();
			// The route below is appended directly to this prefix, so the prefix must already end
			// with any separator the route needs.
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				// The security level stays 0 unless the protocol is exactly "https" and a user
				// profile is loaded. The comparison is case-sensitive, so "HTTPS" also sends 0.
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// Each DateTime is sent as text down to whole seconds, with no time zone or
				// offset. For example, 14:05:09.750 becomes "2024-03-01 14:05:09". The server must
				// read all four values in the same zone the caller used.
				GetNewCentralMemberChangesRequest body = new (pcLastSyncedLocalDateTime.ToString("yyyy-MM-dd HH:mm:ss"), pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncCentralMembers";
				
				// Any non-JSON reply, such as an HTML error page, makes the read below throw, and
				// the catch then returns the empty list.
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralMemberChangesRequest());
				// The status code is never inspected; only the body decides the result. A body
				// that is the JSON literal null gives a null list, so callers must handle null as
				// well as empty.
				return await response_message.Content.ReadFromJsonAsync<List<MemberChangedDateResponse>>(SerializerContext.Default.ListMemberChangedDateResponse());
			}
			catch (System.Exception exc)
			{
				// Only the exception message is logged, without its type or stack trace.
				this.LogErrorMessage(exc.Message);
				// Any failure returns an empty list, the same value a window with no changes would
				// give, so callers cannot tell a failed request from "nothing changed".
				return response;
			}
		}

		/// <summary>
		/// Gets all attendances changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedLocalDateTime">The LastSynced datetime member in table Setting with settingid=3.</param>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=4.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<Attendance>?> GetNewCentralAttendanceListChanges(DateTime pcLastSyncedLocalDateTime, DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<Attendance>? response = new List<Attendance>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// The request carries the same four timestamps as the member request; the server
				// filters on them for attendance rows.
				GetNewCentralAttendanceListChangesRequest body = new (pcLastSyncedLocalDateTime.ToString("yyyy-MM-dd HH:mm:ss"), pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncAttendances";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralAttendanceListChangesRequest());
				// A null or empty result has the same two causes as in the member request: a JSON
				// null body, or an exception that was caught and logged.
				return await response_message.Content.ReadFromJsonAsync<List<Attendance>>(SerializerContext.Default.ListAttendance());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// On failure the caller sees an empty list, and cannot tell it apart from a window
				// with no attendance changes.
				return response;
			}
		}

		/// <summary>
		/// Gets all calibers changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedLocalDateTime">The LastSynced datetime member in table Setting with settingid=5.</param>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=6.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<Caliber>?> GetNewCentralCaliberListChanges(DateTime pcLastSyncedLocalDateTime, DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<Caliber>? response = new List<Caliber>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// All four stamps are truncated to whole seconds before sending, so rows changed
				// within the same second as a bound rely on how the server compares them.
				GetNewCentralCaliberListChangesRequest body = new (pcLastSyncedLocalDateTime.ToString("yyyy-MM-dd HH:mm:ss"), pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncCalibers";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralCaliberListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<Caliber>>(SerializerContext.Default.ListCaliber());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}

		/// <summary>
		/// Gets all Calibertypes changed since last sync time - central DB
		/// </summary>
		[Trace]
		public async Task<List<CaliberTypes>?> GetNewCentralCaliberTypesListChanges()
		{
			List<CaliberTypes>? response = new List<CaliberTypes>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// This request has no time window, so the server decides which caliber types to
				// return on every call.
				GetNewCentralCaliberTypesListChangesRequest body = new (Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncCaliberTypes";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralCaliberTypesListChangesRequest());
				// The HTTP status is not checked; a JSON body is deserialized whatever the code
				// is.
				return await response_message.Content.ReadFromJsonAsync<List<CaliberTypes>>(SerializerContext.Default.ListCaliberTypes());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on failure, the same as when no caliber types come
				// back.
				return response;
			}
		}

		/// <summary>
		/// Gets all AmmunitionCategories changed since last sync time - central DB
		/// </summary>
		[Trace]
		public async Task<List<AmmunitionCategories>?> GetNewCentralAmmunitionCategoriesListChanges()
		{
			List<AmmunitionCategories>? response = new List<AmmunitionCategories>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// This request has no time window; only the key and the security level are sent.
				GetNewCentralAmmunitionCategoriesListChangesRequest body = new (Secrets.DeltaApiKey, securityLevel.ToString() ); 
				// The route name differs from the method name; the server expects
				// "SyncCategories".
				var url = PREFIX + "SyncCategories";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralAmmunitionCategoriesListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<AmmunitionCategories>>(SerializerContext.Default.ListAmmunitionCategories());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}

		/// <summary>
		/// Gets all ammunitions changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedLocalDateTime">The LastSynced datetime member in table Setting with settingid=8.</param>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=9.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<Ammunition>?> GetNewCentralAmmunitionListChanges(DateTime pcLastSyncedLocalDateTime, DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<Ammunition>? response = new List<Ammunition>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// The request carries both the local and the central sync stamp, like the member
				// and attendance requests.
				GetNewCentralAmmunitionListChangesRequest body = new (pcLastSyncedLocalDateTime.ToString("yyyy-MM-dd HH:mm:ss"), pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncAmmunitions";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralAmmunitionListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<Ammunition>>(SerializerContext.Default.ListAmmunition());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}

		/// <summary>
		/// Gets all WalletTransactions changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=10.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<WalletTransactionHistory>?> GetNewCentralWalletTransactionHistoryListChanges(DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<WalletTransactionHistory>? response = new List<WalletTransactionHistory>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// Only the central stamp and the window are sent here. This request has no local
				// stamp, unlike the member, attendance, caliber and ammunition requests.
				GetNewCentralWalletTransactionHistoryListChangesRequest body = new (pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncWalletTransactions";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralWalletTransactionHistoryListChangesRequest());
				// A JSON null body gives null; callers must check for it before iterating.
				return await response_message.Content.ReadFromJsonAsync<List<WalletTransactionHistory>>(SerializerContext.Default.ListWalletTransactionHistory());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on failure, the same as when there are no changes.
				return response;
			}
		}

		/// <summary>
		/// Gets all SalesData changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=11.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<SalesDataHistory>?> GetNewCentralSalesDataHistoryListChanges(DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<SalesDataHistory>? response = new List<SalesDataHistory>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// This request takes one central stamp plus the window; the server filters on
				// them.
				GetNewCentralSalesDataHistoryListChangesRequest body = new (pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				// The route is "SyncSales", not the type name, and the two must be kept apart when
				// renaming.
				var url = PREFIX + "SyncSales";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralSalesDataHistoryListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<SalesDataHistory>>(SerializerContext.Default.ListSalesDataHistory());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}

		/// <summary>
		/// Gets all Attendances changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=12.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<AttendanceHistory>?> GetNewCentralAttendanceHistoryListChanges(DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<AttendanceHistory>? response = new List<AttendanceHistory>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// This request carries history rows, a separate set from the attendance list
				// request, and uses only the central stamp.
				GetNewCentralAttendanceHistoryListChangesRequest body = new (pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				// The route differs from "SyncAttendances" by the "History" suffix; mixing the two
				// up would fetch the wrong table.
				var url = PREFIX + "SyncAttendancesHistory";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralAttendanceHistoryListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<AttendanceHistory>>(SerializerContext.Default.ListAttendanceHistory());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}

		/// <summary>
		/// Gets all AttendanceStatusTypes changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=22.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<AttendanceStatusType>?> GetNewCentralAttendanceStatusTypeListChanges(DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<AttendanceStatusType>? response = new List<AttendanceStatusType>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// All timestamps are sent truncated to seconds, with no zone.
				GetNewCentralAttendanceStatusTypeListChangesRequest body = new (pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncAttendanceStatusTypes";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralAttendanceStatusTypeListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<AttendanceStatusType>>(SerializerContext.Default.ListAttendanceStatusType());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}

		/// <summary>
		/// Gets all MemberCategories changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=29.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<MemberCategories>?> GetNewCentralMemberCategoriesListChanges(DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<MemberCategories>? response = new List<MemberCategories>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// The stamps are sent as text in the same format as in every other request in this
				// class.
				GetNewCentralMemberCategoriesListChangesRequest body = new (pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncMemberCategories";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralMemberCategoriesListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<MemberCategories>>(SerializerContext.Default.ListMemberCategories());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}

		/// <summary>
		/// Gets all Targets changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=31.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<Target>?> GetNewCentralTargetListChanges(DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<Target>? response = new List<Target>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// The stamps are sent as text in the same format as in the other requests.
				GetNewCentralTargetListChangesRequest body = new (pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncTargets";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralTargetListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<Target>>(SerializerContext.Default.ListTarget());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}

		/// <summary>
		/// Gets all UserRoles changed since last sync time - central DB
		/// </summary>
		[Trace]
		public async Task<List<UserRoles>?> GetNewCentralUserRolesListChanges()
		{
			List<UserRoles>? response = new List<UserRoles>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// This request has no time window; only the key and the security level are sent.
				GetNewCentralUserRolesListChangesRequest body = new (Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncUserRoles";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralUserRolesListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<UserRoles>>(SerializerContext.Default.ListUserRoles());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on failure, so an empty role list may mean the call
				// failed.
				return response;
			}
		}

		/// <summary>
		/// Gets all weaponcategories changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=59.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<WeaponCategory>?> GetNewCentralWeaponCategoryListChanges(DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<WeaponCategory>? response = new List<WeaponCategory>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// The window bounds are truncated to whole seconds before sending.
				GetNewCentralWeaponCategoryListChangesRequest body = new (pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncWeaponCategories";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralWeaponCategoryListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<WeaponCategory>>(SerializerContext.Default.ListWeaponCategory());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}

		/// <summary>
		/// Gets all weapontypes changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=50.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<WeaponTypes>?> GetNewCentralWeaponTypesListChanges(DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<WeaponTypes>? response = new List<WeaponTypes>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// The window bounds are truncated to whole seconds before sending.
				GetNewCentralWeaponTypesListChangesRequest body = new (pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncWeaponTypes";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralWeaponTypesListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<WeaponTypes>>(SerializerContext.Default.ListWeaponTypes());
			}
			catch (System.Exception exc)
			{
				// Only the message text is logged.
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}

		/// <summary>
		/// Gets all UserTagTypes changed since last sync time - central DB
		/// </summary>
		[Trace]
		public async Task<List<UserTagTypes>?> GetNewCentralUserTagTypesListChanges()
		{
			List<UserTagTypes>? response = new List<UserTagTypes>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// This request has no time window; the whole set is requested on every call.
				GetNewCentralUserTagTypesListChangesRequest body = new (Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncUserTagTypes";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralUserTagTypesListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<UserTagTypes>>(SerializerContext.Default.ListUserTagTypes());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}

		/// <summary>
		/// Gets all UserTags changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=55.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<UserTags>?> GetNewCentralUserTagsListChanges(DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<UserTags>? response = new List<UserTags>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// The stamps are sent as text in the same format as in the other requests.
				GetNewCentralUserTagsListChangesRequest body = new (pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncUserTags";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralUserTagsListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<UserTags>>(SerializerContext.Default.ListUserTags());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}

		/// <summary>
		/// Gets all weapons changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=64.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<Weapons>?> GetNewCentralWeaponsListChanges(DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<Weapons>? response = new List<Weapons>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// The stamps are sent as text in the same format as in the other requests.
				GetNewCentralWeaponsListChangesRequest body = new (pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncWeapons";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralWeaponsListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<Weapons>>(SerializerContext.Default.ListWeapons());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}
		
		/// <summary>
		/// Save the provided weapon (Central!)
		/// </summary>
		[Trace]
		public async Task<SaveWeaponResponse?> SaveCentralWeaponAsync(Weapons pcWeapon)
		{
			// On failure the caller gets this freshly created response object, not null. Its
			// fields are whatever the parameterless constructor sets, so they do not show that the
			// save failed.
			SaveWeaponResponse? response = new SaveWeaponResponse();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// The whole weapon object is wrapped in the request and serialized through the
				// source-generated context, so only members known to that context are sent.
				NewWeaponRequest body = new (pcWeapon, Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "NewWeapon";
				
				// This is an upload, not a windowed fetch. Repeating it after an unclear failure
				// can send the same weapon twice, since nothing here guards against duplicates.
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewWeaponRequest());
				// If the body is not JSON, the read throws and the default object from above is
				// returned instead.
				return await response_message.Content.ReadFromJsonAsync<SaveWeaponResponse>(SerializerContext.Default.SaveWeaponResponse());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				return response;
			}
		}

		/// <summary>
		/// Gets all CanteenItems changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=72.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<CanteenItems>?> GetNewCentralCanteenItemsListChanges(DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<CanteenItems>? response = new List<CanteenItems>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// The stamps are sent as text in the same format as in the other requests.
				GetNewCentralCanteenItemsListChangesRequest body = new (pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncCanteenItems";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralCanteenItemsListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<CanteenItems>>(SerializerContext.Default.ListCanteenItems());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}
		

		/// <summary>
		/// Gets all WeaponsHandoutHistory changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=76.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<WeaponsHandoutHistory>?> GetNewCentralWeaponsHandoutHistoryListChanges(DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<WeaponsHandoutHistory>? response = new List<WeaponsHandoutHistory>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// The route is singular, "SyncWeaponHandoutHistory", while the method and type
				// names are plural.
				GetNewCentralWeaponsHandoutHistoryListChangesRequest body = new (pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncWeaponHandoutHistory";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralWeaponsHandoutHistoryListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<WeaponsHandoutHistory>>(SerializerContext.Default.ListWeaponsHandoutHistory());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}
		
		/// <summary>
		/// Save the provided Weapons Handout History
		/// </summary>
		[Trace]
		public async Task<SaveWeaponHandoutHistoryResponse?> SaveCentralWeaponsHandoutHistoryAsync(WeaponsHandoutHistory pcWeaponsHandoutHistory)
		{
			// On failure this default object is returned, so callers cannot rely on non-null alone
			// to mean the upload succeeded.
			SaveWeaponHandoutHistoryResponse? response = new SaveWeaponHandoutHistoryResponse();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// The whole handout record is wrapped together with the key and the security
				// level.
				NewWeaponHandoutHistoryRequest body = new (pcWeaponsHandoutHistory, Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "NewWeaponHandoutHistory";
				
				// The same record can be posted twice if a caller retries after an exception,
				// because the server's reply is lost when the request throws.
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewWeaponHandoutHistoryRequest());
				return await response_message.Content.ReadFromJsonAsync<SaveWeaponHandoutHistoryResponse>(SerializerContext.Default.SaveWeaponHandoutHistoryResponse());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// This returns the default response object, not null.
				return response;
			}
		}

		/// <summary>
		/// Gets all IntroduceeRegister changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=80.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<IntroduceeRegister>?> GetNewCentralIntroduceeRegisterListChanges(DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<IntroduceeRegister>? response = new List<IntroduceeRegister>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// The stamps are sent as text in the same format as in the other requests.
				GetNewCentralIntroduceeRegisterListChangesRequest body = new (pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncIntroduceeRegister";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralIntroduceeRegisterListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<IntroduceeRegister>>(SerializerContext.Default.ListIntroduceeRegister());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}
		

		/// <summary>
		/// Gets all SytarexTypes changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=85.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<SytarexTypes>?> GetNewCentralSytarexTypesListChanges(DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<SytarexTypes>? response = new List<SytarexTypes>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// The stamps are sent as text in the same format as in the other requests.
				GetNewCentralSytarexTypesListChangesRequest body = new (pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncSytarexTypes";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralSytarexTypesListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<SytarexTypes>>(SerializerContext.Default.ListSytarexTypes());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}

		/// <summary>
		/// Gets all SytarexCards changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=87.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<SytarexCards>?> GetNewCentralSytarexCardsListChanges(DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<SytarexCards>? response = new List<SytarexCards>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// The stamps are sent as text in the same format as in the other requests.
				GetNewCentralSytarexCardsListChangesRequest body = new (pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncSytarexCards";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralSytarexCardsListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<SytarexCards>>(SerializerContext.Default.ListSytarexCards());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}

		/// <summary>
		/// Gets all SytarexResults changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=90.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<SytarexResults>?> GetNewCentralSytarexResultsListChanges(DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<SytarexResults>? response = new List<SytarexResults>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// The stamps are sent as text in the same format as in the other requests.
				GetNewCentralSytarexResultsListChangesRequest body = new (pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncSytarexResults";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralSytarexResultsListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<SytarexResults>>(SerializerContext.Default.ListSytarexResults());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}

		/// <summary>
		/// Gets all settings changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=91.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<Setting>?> GetNewCentralSettingsListChanges(DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<Setting>? response = new List<Setting>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// This fetches rows of the same Setting table whose stored stamps drive all the
				// other requests, so applying it can change later windows.
				GetNewCentralSettingsListChangesRequest body = new (pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncSettings";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralSettingsListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<Setting>>(SerializerContext.Default.ListSetting());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on failure, and the local settings are then left as
				// they were.
				return response;
			}
		}

		/// <summary>
		/// Gets all UserSettings changed since last sync time - central DB
		/// </summary>
		/// <param name="pcLastSyncedCentralDateTime">The LastSynced datetime member in table Setting with settingid=100.</param>
		/// <param name="tmUpperLimitDateTime">The maximum date for moduledatestamp.</param>
		/// <param name="tmLowerLimitDateTime">The minimum date for mouduledatestamp. </param>
		[Trace]
		public async Task<List<UserSettings>?> GetNewCentralUserSettingsListChanges(DateTime pcLastSyncedCentralDateTime, DateTime tmUpperLimitDateTime, DateTime tmLowerLimitDateTime)
		{
			List<UserSettings>? response = new List<UserSettings>();
			string PREFIX = RequestPrefix();
			int securityLevel = 0;
			try
			{
				if (MauiProgram.Settings.ApiProtocol == "https" && MauiProgram.CurrentUserProfile is not null)
					securityLevel = (int)MauiProgram.CurrentUserProfile.SecurityLevel;

				// The stamps are sent as text in the same format as in the other requests.
				GetNewCentralUserSettingsListChangesRequest body = new (pcLastSyncedCentralDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmUpperLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), tmLowerLimitDateTime.ToString("yyyy-MM-dd HH:mm:ss"), Secrets.DeltaApiKey, securityLevel.ToString() ); 
				var url = PREFIX + "SyncUserSettings";
				
				HttpResponseMessage response_message = await this.NewCentralHttpClient.PostAsJsonAsync(url, body, SerializerContext.Default.GetNewCentralUserSettingsListChangesRequest());
				return await response_message.Content.ReadFromJsonAsync<List<UserSettings>>(SerializerContext.Default.ListUserSettings());
			}
			catch (System.Exception exc)
			{
				this.LogErrorMessage(exc.Message);
				// An empty list is returned on any exception.
				return response;
			}
		}
		
	}
}
