/*
 * Checks whether the FTP upload settings stored in the application database are complete enough
 * for one of two upload targets. The settings are read from the database on the first check. Each
 * check first needs a non-empty server, user name and password, and then the folder for its own
 * target. The static entry point creates a new instance without a logger, so every call reloads
 * the settings and logs no warning.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace PrinoVex.Models
{

	internal class FtpSettings
	{
		private readonly ILogger<FtpSettings>? _Log;
		/// <summary>
		/// Set only after all five settings are read, so one instance reads the database once.
		/// </summary>
		private bool LoadCompleted;
		public string? FtpServer { get; set; }
		public string? FtpSytarexLocation { get; set; }
		public string? FtpBackupLocation { get; set; }
		public string? Username { get; set; }
		public string? Password { get; set; }

		public FtpSettings()
		{ }

		public FtpSettings(ILogger<FtpSettings>? log)
		{
			_Log = log;
		}

		/// <summary>
		/// Reads each setting by key in turn. An empty Value leaves the property empty, and the
		/// checks treat that as invalid.
		/// </summary>
		private async Task LoadSettings()
		{
			FtpServer = (await App.Engine.Database.LoadSetting("FtpServer")).Value;
			Username = (await App.Engine.Database.LoadSetting("FtpUsername")).Value;
			Password = (await App.Engine.Database.LoadSetting("FtpPassword")).Value;
			FtpBackupLocation = (await App.Engine.Database.LoadSetting("FtpDatabaseUploadLocation")).Value;
			FtpSytarexLocation = (await App.Engine.Database.LoadSetting("FtpSytarexUploadLocation")).Value;
			LoadCompleted = true;
		}

		public async Task<bool> IsValidForSYTAREX()
		{
			if (!LoadCompleted)
				await LoadSettings();

			if (!await LoginDetailsValid())
				return false;

			if (string.IsNullOrEmpty(FtpSytarexLocation))
				return false;

			return true;
		}

		public async Task<bool> IsValidForBackup()
		{
			if (!LoadCompleted)
				await LoadSettings();

			if (!await LoginDetailsValid())
				return false;

			if (string.IsNullOrEmpty(FtpBackupLocation))
				return false;

			return true;
		}

		/// <summary>
		/// Any location other than the two handled cases returns false without reading the
		/// database.
		/// </summary>
		public static async Task<bool> IsValid(eFtpUploadLocation uploadLocation)
		{
			var ftpSettings = new FtpSettings();

			switch (uploadLocation)
			{
				case eFtpUploadLocation.DatabaseBackup:
					return await ftpSettings.IsValidForBackup();

				case eFtpUploadLocation.SytarexUploads:
					return await ftpSettings.IsValidForSYTAREX();
			}

			return false;
		}

		/// <summary>
		/// Loads the settings itself if needed, so it works even when called first. The warning is
		/// written only when a logger was supplied.
		/// </summary>
		private async Task<bool> LoginDetailsValid()
		{
			if (!LoadCompleted)
				await LoadSettings();

			if (string.IsNullOrEmpty(FtpServer) || string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
			{
				_Log?.LogWarning("No FTP settings are provided and hence the backup of the database is not stored offsite / on another device");
				return false;
			}

			return true;
		}

	}
}
