/*
 * Extends the platform e-mail message with a sender address and an application name, both stored
 * as plain settable values.
 */
using Microsoft.Maui.ApplicationModel.Communication;

namespace PrinoVex.Send;

public class BrivevioEmailMessage : EmailMessage
{

	private string _ApplicationName;

	/// <summary>The sender's address.</summary>
	public string From { get; set; }

	public string ApplicationName
	{
		get
		{
			return _ApplicationName;
		}
		set
		{
			_ApplicationName = value;
		}
	}
}
