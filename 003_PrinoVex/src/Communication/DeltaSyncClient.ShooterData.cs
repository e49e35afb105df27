/*
 * Turns a JSON array of shooter records into ShooterDataModel objects and stores them one by one
 * through the engine's database. It also declares the handler signature for delta sync completion.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using PrinoVex.Database;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;

using System.IO.Compression;

namespace PrinoVex.Communication
{
    partial class DeltaSyncClient : SyncClient, IClient
    {
        public delegate void DeltaSyncCompletedHandler(DeltaSyncClient source, EventArgs args);

		/// <summary>
		/// Saves the shooters received as JSON to the local database.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public async Task SaveShooterData(string data)
		{
			// Malformed JSON throws here, while a JSON null literal yields null instead of a list.
			List<PrinoVex.Database.Models.ShooterDataModel> shooter_data_result = JsonConvert.DeserializeObject<List<PrinoVex.Database.Models.ShooterDataModel>>(data);

			if (shooter_data_result != null)
			{
				foreach (PrinoVex.Database.Models.ShooterDataModel shooter in shooter_data_result)
				{
					// Each save is awaited before the next, so a failing save stops the remaining
					// shooters from being stored.
					await App.Engine.Database.SaveMember(shooter, true);
				}
			}
		}
	}
}
