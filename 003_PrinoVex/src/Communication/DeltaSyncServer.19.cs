/*
 * Serves one accepted TCP client per call: it reads a single line of JSON, checks its DataType
 * through BaseHeader, and then parses the full request type that name points to. For a connect
 * request that asks for settings, it loads the stored user settings and copies the payment
 * processor fields into a one-item list. It writes that list back as a JSON response wrapper. The
 * client, stream and reader are disposed when the call ends, and any exception is logged instead
 * of rethrown, so one failing client does not end the caller.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Shared;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Data;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace PrinoVex.Communication;

internal partial class DeltaSyncServer
{
	private async Task HandleClientAsync(TcpClient client)
	{
		// The try and finally sit inside both using scopes, so they run before the stream and
		// client are disposed.
		using (client)
		await using (var stream = client.GetStream())
		try
		{
			using var reader = new StreamReader(stream);
			// Only this first read is bounded: if no newline arrives within five seconds, the read
			// is cancelled and the exception goes to the catch below.
			using var readTimeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
			// A connection closed before any line arrives yields null, which is turned into an
			// empty string before parsing.
			var requestJson = (await reader.ReadLineAsync(readTimeout.Token)) ?? string.Empty;
			string response = string.Empty;
			ResponseHeader? responseHeader = new ResponseHeader();

			var baseRequest = BaseHeader.Desserialize(requestJson);
			RequestHeader? requestHeader = new RequestHeader();

			if (_Log.IsEnabled(LogLevel.Information))
			{
				_Log.LogInformation($"DeltaSyncClient Connected. ClientIp={client.Client.RemoteEndPoint}, DataType={baseRequest.DataType}, DataContent={requestJson}");
			}

			switch (baseRequest.DataType)
			{
				case nameof(RequestDeltaSyncClientConnect):

					// The same line is parsed a second time, now as the concrete type, to reach
					// its RequestHeader.
					RequestDeltaSyncClientConnect? DeltaRequest = JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(requestJson);

					if (DeltaRequest is null)
						break;

					requestHeader = DeltaRequest.RequestHeader;

					if (requestHeader is not null)
					{
						SettingsViewModel _settingsViewModel = new SettingsViewModel();
						var users = await Settings.GetUserSettingsAsync();

						_settingsViewModel.PaymentProcessorUserName = users.PaymentProcessorUserName;
						_settingsViewModel.PaymentProcessorPassWord = users.PaymentProcessorPassWord;
						_settingsViewModel.PaymentProcessorToken = users.PaymentProcessorToken;
						_settingsViewModel.PaymentProcessorApiKey = users.PaymentProcessorApiKey;
						_settingsViewModel.PaymentProcessorOAuth = users.PaymentProcessorOAuth;
						_settingsViewModel.PaymentProcessorLocation = users.PaymentProcessorLocation;
						_settingsViewModel.PaymentProcessorVersion = users.PaymentProcessorVersion;
						_settingsViewModel.PaymentProcessorAuthCode = users.PaymentProcessorAuthCode;
						_settingsViewModel.PaymentProcessorEnvironment = users.PaymentProcessorEnvironment;
						_settingsViewModel.PaymentProcessorReturnCode = users.PaymentProcessorReturnCode;

						switch (requestHeader.CommandType)
						{
							case CommandType.GetSettingsFromPaymentProcessor:
								responseHeader = new ResponseHeader() { CommandType = CommandType.GetSettingsFromPaymentProcessorResponse, IsSyncNeeded = false };

								PaymentProcessorSettingsResponse Response = new PaymentProcessorSettingsResponse()
								{
									Id = -1,
									PaymentProcessorApiKey = _settingsViewModel.PaymentProcessorApiKey,
									PaymentProcessorAuthCode = _settingsViewModel.PaymentProcessorAuthCode,
									PaymentProcessorEnvironment = _settingsViewModel.PaymentProcessorEnvironment,
									PaymentProcessorLocation = _settingsViewModel.PaymentProcessorLocation,
									PaymentProcessorOAuth = _settingsViewModel.PaymentProcessorOAuth,
									PaymentProcessorPassWord = _settingsViewModel.PaymentProcessorPassWord,
									PaymentProcessorReturnCode = _settingsViewModel.PaymentProcessorReturnCode,
									PaymentProcessorToken = _settingsViewModel.PaymentProcessorToken,
									PaymentProcessorVersion = _settingsViewModel.PaymentProcessorVersion,
									PaymentProcessorUserName = _settingsViewModel.PaymentProcessorUserName,
								};

								// The one settings record goes into a list so it fits the
								// list-typed data of ResponseWrapper.
								var ResultList = new List<PaymentProcessorSettingsResponse>();
								ResultList.Add(Response);

								var fResponss = new ResponseWrapper<List<PaymentProcessorSettingsResponse>>
								{
									Header = responseHeader,
									Data = ResultList.ToList(),
								};
								response = JsonConvert.SerializeObject(fResponss);
								// The JSON is written as raw UTF-8 bytes with no newline or length
								// prefix after it.
								await stream.WriteAsync(Encoding.UTF8.GetBytes(response));
								break;
							case CommandType.UpdatePaymentProcessorSettings:

								break;
							default:

								break;
						}
					}
					break;

				default:
					// The error is set only on the local header; nothing is written to the stream
					// on this path.
					responseHeader.ErrorHeader = new ErrorHeader { Error = MessageCode.InternalError };
					break;
			}
		}
		
		catch (Exception ex)
		{
			// Read timeouts, JSON parse errors and socket failures all end here.
			_Log.LogError(ex, $"DeltaSyncClient encountered an error: {ex.Message}");
		}
		finally
		{
			// The client is still open here, so RemoteEndPoint can still be read.
			_Log.LogInformation($"DeltaSyncClient Disconnected. ClientIp={client.Client.RemoteEndPoint}");
		}
	}
}
