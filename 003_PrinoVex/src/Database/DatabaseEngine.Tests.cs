using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
        /// <summary>
        /// يقوم بتحديث فئة عضو مع التحقق من الطابع الزمني وإرجاع الفئة المحدثة.
        /// </summary>
        /// <param name="memberCategory">بيانات فئة العضو.</param>
        /// <param name="FromNetMQ">يحدد إذا كان الطلب من خدمة رسائل خارجية.</param>
        /// <returns>كائن فئة الأعضاء المحدث.</returns>
        public async Task<MemberCategories?> SaveMemberCategories(MemberCategories memberCategory, bool FromNetMQ = false)
        {
            memberCategory.LastChangeDate = DateTime.Now;
            
            IsNewerRecordResponse response = await IsNewerRecord(memberCategory, FromNetMQ);
            if (FromNetMQ && response.IsNewerRecord)
            {
                return memberCategory;
            }

            await LockDb("SaveMemberCategories");
            int result = 0;

            if (memberCategory.ID != 0 && FromNetMQ)
            {
                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("SaveMemberCategories(). Received a member category with a DB ID whereas expected 0!");

                if (_Log.IsEnabled(LogLevel.Information))
                    _Log.LogInformation("SaveMemberCategories(). Reset the ID to 0 for MemberCategoryID: {member_catehory}", memberCategory.ID);
                memberCategory.ID = 0;
            }

            if (memberCategory.ID == 0)
            {
                memberCategory.RowGuid = Guid.NewGuid();
                result = await _database.InsertAsync(memberCategory);
            }
            else
            {
                result = await _database.UpdateAsync(memberCategory);
            }

            UnlockDb("SaveMemberCategories");
            App.Engine.MessageQueue.MemberCategoryUpdated(memberCategory);
            return memberCategory;
        }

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
