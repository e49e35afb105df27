/*
 * Startup and configuration for the engine. Initialize reports success only when the license is
 * valid and both the communications and database passwords are non-empty. FindPrinters lists label
 * printers and raises busy-indicator start and stop events around the search. LoadSettings reads
 * role flags from stored settings and applies each one to the engine, where "1" means true and any
 * other value false, then loads the local IP.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Licensing;
using PrinoVex.Models;
using PrinoVex.Printers;
using PrinoVex.Printers.Models;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace PrinoVex.Core;

internal partial class Engine
{
	
	public async Task<bool> Initialize()
	{
		// The license result is only the starting value; an empty communications or database
		// password below turns it to false.
		var isValidLicense = await new License().IsValid();

		if (string.IsNullOrEmpty(CommunicationsPassword))
		{
			isValidLicense = false;
		}

		if (string.IsNullOrEmpty(DatabasePassword))
		{
			isValidLicense = false;
		}

		return isValidLicense;
	}

	public async Task<bool> FindPrinters()
	{
		try
		{
			OnStartBusyIndicator?.Invoke(this, "Zoeken printers...");

			var findPrinters = await _LabelPrinter.ListPrinters();

			OnStopBusyIndicator?.Invoke(this, "");

			// A non-null printer list counts as success, even if it is empty.
			return findPrinters is not null ? true : false;
		}
		catch (Exception ex)
		{
			// The indicator is stopped on failure too, so the busy display does not stay on when
			// listing printers throws.
			OnStopBusyIndicator?.Invoke(this, "");

			return false;
		}
	}

	public async Task LoadSettings()
	{
		try
		{
			var isDatabaseStandalone = await App.Engine.Database.LoadSetting("StandAloneMode");

			// An empty RowGuid marks a setting that has no stored row, and the engine then keeps
			// its current value.
			if (isDatabaseStandalone.RowGuid != Guid.Empty)
			{
				App.Engine.SetStandalone(isDatabaseStandalone.Value == "1");
			}

			var isDatabaseReportRangeUsage = await App.Engine.Database.LoadSetting("ReportRangeUsage");

			if (isDatabaseReportRangeUsage.RowGuid != Guid.Empty)
			{
				App.Engine.SetReportRangeUsage(isDatabaseReportRangeUsage.Value == "1");
			}

			//
			// Is Canteen?
			//
			var isCanteen = await App.Engine.Database.LoadSetting("IsCanteen");

			// Only this check and the IsGunCageDisplay check also accept a null result from
			// LoadSetting.
			if (isCanteen is not null && isCanteen.RowGuid != Guid.Empty)
			{
				App.Engine.SetAsCanteen(isCanteen.Value == "1");
			}

			//
			// Is Gun Cage Display?
			//
			var isGunCageDisplay = await App.Engine.Database.LoadSetting("IsGunCageDisplay");

			if (isGunCageDisplay is not null && isGunCageDisplay.RowGuid != Guid.Empty)
			{
				App.Engine.SetAsGunCageDisplay(isGunCageDisplay.Value == "1");
			}

			//
			// Workstation?
			//
			var isDatabaseWorkstation = await App.Engine.Database.LoadSetting("IsWorkstation");

			if (isDatabaseWorkstation.RowGuid != Guid.Empty)
			{
				App.Engine.SetAsWorkstation(isDatabaseWorkstation.Value == "1");
			}

			var isDatabasePaymentProcessor = await App.Engine.Database.LoadSetting("IsPaymentProcessor");

			if (isDatabasePaymentProcessor.RowGuid != Guid.Empty)
			{
				App.Engine.SetAsPaymentProcessor(isDatabasePaymentProcessor.Value == "1");
			}

			//
			// Is Gun Cage?
			//
			var isGunCage = await App.Engine.Database.LoadSetting("IsGunCage");

			if (isGunCage.RowGuid != Guid.Empty)
			{
				App.Engine.SetAsGunCage(isGunCage.Value == "1");
			}

			//
			// Is Attendance Kiosk?
			//
			var isAttendanceKiosk = await App.Engine.Database.LoadSetting("IsAttendanceKiosk");

			if (isAttendanceKiosk.RowGuid != Guid.Empty)
			{
				App.Engine.SetAsAttendanceKiosk(isAttendanceKiosk.Value == "1");
			}

			//
			// Show User Tags?
			//
			var showUserTags = await App.Engine.Database.LoadSetting("ShowUserTags");

			if (showUserTags.RowGuid != Guid.Empty)
			{
				App.Engine.SetShowUserTags(showUserTags.Value == "1");
			}

			// Any exception while loading a flag jumps straight to the handler, so the local IP is
			// then not loaded.
			await App.Engine.LoadLocalIP();
		}
		catch (Exception ex)
		{
			ExceptionHandling(ex);
		}
	}
}
