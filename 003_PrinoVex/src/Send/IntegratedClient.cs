/*
 * Passes a prepared message to the platform's e-mail composer and reports the outcome as a
 * boolean. Any exception is logged by its message instead of being rethrown.
 */
using PrinoVex.Database;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Storage;
using System.Net.Mail;

namespace PrinoVex.Send;

internal class IntegratedClient(BrivevioEmailMessage emailMessage, string replyTo)
{
	private readonly ILogger<IntegratedClient> _Log = App.Engine.LogFactory.CreateLogger<IntegratedClient>();
	private readonly BrivevioEmailMessage eMailMessage = emailMessage;

	public async Task<bool> SendEmailAsync()
	{
		try
		{
			// A true result only means the composer opened without an exception. It does not
			// confirm that the mail was sent.
			await Email.ComposeAsync(eMailMessage);
			return true;
		}
		catch (FeatureNotSupportedException ex)
		{
			// This is raised when the device has no e-mail support, and it is handled the same way
			// as any other failure.
			_Log.LogInformation(ex.Message, eMessageLevel.Error);
			return false;
		}
		catch (Exception ex)
		{
			_Log.LogInformation(ex.Message, eMessageLevel.Error);
			return false;
		}
	}
}
