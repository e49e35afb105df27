/*
 * Builds the settings list for syncing. On the payment processor it loads each code in
 * App.Engine.SettingsToSync from the local database, one awaited call at a time, in list order.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using SQLite;
using System.Net.Mail;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
	public async Task<List<Setting>> GetSettingsToSync()
	{
		var settingsList        = new List<Setting>();

		if (App.Engine.IsPaymentProcessor)
		{
			if (_Log.IsEnabled(LogLevel.Information))
				_Log.LogInformation("Retrieving settings locally as this is the Payment Processor.");

			foreach(var code in App.Engine.SettingsToSync)
			{
				var setting        = await App.Engine.Database.LoadSetting(code);
				settingsList.Add(setting);
			}

			return settingsList;
		}

		if (_Log.IsEnabled(LogLevel.Information))
			_Log.LogInformation("Requesting settings from Payment Processor.");

		// Other instances reach this line with nothing added, so they get an empty list.
		return settingsList;
	}
}
