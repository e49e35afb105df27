/*
 * Answers a sync request by reading whole tables from the local database, each with a 0 argument,
 * and adding per-member change timestamps. All of it goes into numbered DataSets slots of a
 * ClientServerRequestResponse, which is serialized and sent through the request's Communication
 * call to the engine's UDP address on the delta-sync port. Every read is awaited one after
 * another, so the tables are read at slightly different moments. The method returns the Response
 * text from Passphrase.Encryption over the communications password, an empty string when that call
 * reports no Result, or "failed" after logging an exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Policy;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
private async Task<string> GetUserSettings(ClientServerRequest oReq)
{
	// Stays "failed" only when an exception is caught, because the normal path returns from inside
	// the try.
	var oResult = "failed";

	try
	{
		var oResponse = new ClientServerRequestResponse(App.Engine.CommunicationsPassword);
		// The id echoes the incoming request name, so a request named X gets the id "Response_X".
		oResponse.RequestID = "Response_" + oReq.Request;

		var oFilterCheck = await App.Engine.Database.GetWalletTransactionHistoryUnFiltered(0);
		var oShooters = await App.Engine.Database.GetShootersEnforceFilterUnFiltered(0);
		var oGetMemberChangedDates = await App.Engine.Database.GetAllMemberChangedDatesForExport(0);

		var lMemberChangedDateResponse = new List<MemberChangedDateResponse>();
		// Makes one GetMemberLastChanged call per shooter, so this loop costs one database round
		// trip per member.
		foreach (var oMem in oShooters)
		{
			var oOne = await App.Engine.Database.GetMemberLastChanged(oMem.MEMBERID);
			var oDateChange = new MemberChangedDateResponse();

			// A member with no change record still gets an entry, left at its default field
			// values, so the list keeps one item per shooter in shooter order.
			if (oOne != null)
			{
				var oTime = oOne.LastChangedDate;
				// A deleted record is stamped with the current local time instead of its stored
				// date, so it reads as the newest change.
				if (oOne.Deleted)
					oTime = DateTime.Now;
				oDateChange.MemberId = oMem.MEMBERID;
				// Ticks count 100-nanosecond units since midnight, 1 January of year 1, and are
				// sent as a plain long rather than a DateTime.
				oDateChange.ChangedDateTicks = oTime.Ticks;
				oDateChange.ObjectID = oOne.Id;
			}

			lMemberChangedDateResponse.Add(oDateChange);
		}

		var oGetMemberLastChanges = await App.Engine.Database.GetAttendanceUnFiltered(0);
		var oGetCaliber = await App.Engine.Database.GetCaliberUnFiltered(0);
		var oGetCaliberTypes = await App.Engine.Database.GetCaliberTypesUnFiltered(0);
		var oGetAmmunitionCategories = await App.Engine.Database.GetAmmunitionCategoriesUnFiltered(0);
		var oGetAmmunition = await App.Engine.Database.GetAmmunitionUnFiltered(0);
		var oGetWalletTransactionHistoryUnFiltered = await App.Engine.Database.GetWalletTransactionHistoryUnFiltered(0);
		var oGetSalesDataHistoryUnFiltered = await App.Engine.Database.GetSalesDataHistoryUnFiltered(0);
		var oGetAttendanceHistory = await App.Engine.Database.GetAttendanceHistoryUnFiltered(0);
		var oGetAttendance = await App.Engine.Database.GetAttendanceUnFiltered(0);
		var oGetAttendanceStatusType = await App.Engine.Database.GetAttendanceStatusTypeUnFiltered(0);
		var oGetMemberCategories = await App.Engine.Database.GetMemberCategoryUnFiltered(0);
		var oGetTargets = await App.Engine.Database.GetTargetUnFiltered(0);
		var oGetUserRoles = await App.Engine.Database.GetUserRolesUnFiltered(0);
		var oGetWeaponCategory = await App.Engine.Database.GetWeaponCategoryUnFiltered(0);
		var oGetSytarexResults = await App.Engine.Database.GetSytarexResultsUnFiltered(0);
		var oGetWeaponTypes = await App.Engine.Database.GetWeaponTypesUnFiltered(0);
		var oGetUserTagTypes = await App.Engine.Database.GetUserTagTypesUnFiltered(0);
		var oGetUserTags = await App.Engine.Database.GetUserTagsUnFiltered(0);
		var oGetWeapons = await App.Engine.Database.GetWeaponsUnFiltered(0);
		var oGetCanteenItems = await App.Engine.Database.GetCanteenItemsUnFiltered(0);
		var oGetIntroduceeRegistry = await App.Engine.Database.GetIntroduceeRegistryUnFiltered(0);
		var oGetWeaponsHandoutHistory = await App.Engine.Database.GetWeaponsHandoutHistoryUnFiltered(0);
		var oGetSytarexTypes = await App.Engine.Database.GetSytarexTypesUnFiltered(0);
		var oGetSytarexCards = await App.Engine.Database.GetSytarexCardsUnFiltered(0);
		var oGetSettings = await App.Engine.Database.GetSettingUnFiltered(0);
		var oGetUserSettings = await App.Engine.Database.GetUserSettingsUnFiltered(0);

		// Each table is tied to its slot only by the number used here.
		oResponse.DataSets = oFilterCheck;
		oResponse.DataSets4 = oShooters;
		oResponse.DataSets5 = lMemberChangedDateResponse;

		oResponse.DataSets6 = oGetMemberLastChanges;
		oResponse.DataSets7 = oGetCaliber;
		oResponse.DataSets8 = oGetCaliberTypes;
		oResponse.DataSets9 = oGetAmmunitionCategories;
		oResponse.DataSets10 = oGetAmmunition;
		oResponse.DataSets11 = oGetWalletTransactionHistoryUnFiltered;
		oResponse.DataSets12 = oGetSalesDataHistoryUnFiltered;
		oResponse.DataSets13 = oGetAttendanceHistory;
		oResponse.DataSets14 = oGetAttendance;
		oResponse.DataSets15 = oGetAttendanceStatusType;

		oResponse.DataSets16 = oGetMemberCategories;
		oResponse.DataSets17 = oGetTargets;
		oResponse.DataSets18 = oGetUserRoles;
		oResponse.DataSets19 = oGetWeaponCategory;
		oResponse.DataSets20 = oGetSytarexResults;
		oResponse.DataSets21 = oGetWeaponTypes;
		oResponse.DataSets22 = oGetUserTagTypes;
		oResponse.DataSets23 = oGetUserTags;
		oResponse.DataSets24 = oGetWeapons;
		oResponse.DataSets25 = oGetCanteenItems;

		oResponse.DataSets26 = oGetIntroduceeRegistry;
		oResponse.DataSets27 = oGetWeaponsHandoutHistory;
		oResponse.DataSets28 = oGetSytarexTypes;
		oResponse.DataSets30 = oGetSytarexCards;
		oResponse.DataSets31 = oGetSettings;
		oResponse.DataSets32 = oGetUserSettings;


		// Serializing happens after every slot is set, so an assignment made after this line would
		// not reach the payload that is sent.
		var oAntwoort = oResponse.Serialize();
		// The communications password is passed along with the serialized payload.
		var oFoo = oReq.Communication("GetUserSettings", App.Engine.Udp.IpAddress, App.Engine.CommunicationPortDeltaSync, oAntwoort,
			App.Engine.CommunicationsPassword);

		string sResult = "";
		// The returned text comes from this call on the communications password, not from the sent
		// payload.
		var oPas = Common.Passphrase.Encryption(App.Engine.CommunicationsPassword, true);
		if (oPas.Result)
		{
			sResult = oPas.Response;
		}

		return sResult;
	}
	catch (Exception ex)
	{
		// Logs the full exception with 1 as the second argument, then the method falls through to
		// return "failed".
		await App.Engine.LogMessage($"Class DeltaSyncServer, method GetUserSettings exception: {ex}", 1);
	}

	return oResult;
}

    }
}
