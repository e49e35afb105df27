using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using Makaretu.Dns;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

internal class DeltaSyncServer
{
	public async Task<string> ExecuteCommand(string md5SignedBy, string apiCommand, dynamic message)
	{
		// Command names are matched exactly, so casing and spelling must agree with the sender.
		switch (apiCommand)
		{
			case "KeepAlive":
			{
				//Dummy method call, used to check-in to check if the connection is still valid.
				return ReturnMessageGenerator.Ok();
			}

			case "GetSalesDataHistory":
				break;
		}

		// Any command not answered above, including an unrecognised one, gets an empty string
		// rather than an error message.
		return string.Empty;
	}
}
