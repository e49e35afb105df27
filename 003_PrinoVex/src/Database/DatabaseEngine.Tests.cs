using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        public async Task<SalesData> SaveSalesData(SalesData salesData, bool FromNetMQ = false)
        {
            await LockDb("SaveSalesData");
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation("{json}", Newtonsoft.Json.JsonConvert.SerializeObject(salesData));
#if !DEBUG
            await _database.UpdateAsync(salesData);
#endif
            UnlockDb("SaveSalesData");
            return salesData;
        }
    }
}
