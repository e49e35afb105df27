/*
 * Handles a target update by saving the request's target through the database synchronizer, then
 * replying with a success message naming it.
 */
using Newtonsoft.Json;
namespace PrinoVex.Communication
{
	internal partial class LiveSyncServer
	{
		private async System.Threading.Tasks.Task<NetworkResult> HandleTargetUpdateAsync(Models.ClientServerRequest protocol)
		{
			string body = string.Empty;

			// Deserialize the wallet
			Database.Models.Wallet? wallet = JsonConvert.DeserializeObject<Database.Models.Wallet>(protocol.Data);

			// The null-forgiving operator assumes the request already carries a requesting target.
			Database.Models.Target requestingTarget = protocol.RequestingTarget!;
			Database.Models.Target? target = await App.Database.Sychronizer.SaveTargetAsync(requestingTarget);
			// The change date is written as year, month and day digits with no separators.
			string resultData = $"Succesfully updated / added: {requestingTarget.RowGuid} ( change date: {requestingTarget.LastChangeDate:yyyyMMdd})";

			return new NetworkResult { Data = resultData, SyncType = Models.SyncTypes.Success };
		}
	}
}
