/*
 * Builds an Excel export of members from columns the user picks. GetAllAvailableAttributes turns
 * each instance field of a type into a ReportParameters entry that can be selected. CreateReport
 * writes the selected names as a header row, then one row per stored member. Each database record
 * is converted to MemberData and its selected fields are read by reflection, so the FieldInfo
 * entries must be fields of MemberData. The workbook is saved to memory and handed to SaveService
 * under a dated file name.
 */
using PrinoVex.Core;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.XlsReports.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Storage;
using Syncfusion.XlsIO;
using System.Collections.ObjectModel;
using System.Reflection;
using IApplication = Syncfusion.XlsIO.IApplication;

namespace PrinoVex.XlsReports
{
    class DynamicXlsGenerator
    {
        private List<ReportParameters> ReportFields;

        /// <summary>
        /// Every field of T as a column to choose from, none chosen yet; the name drops the leading
        /// underscore of a backing field.
        /// </summary>
        public List<ReportParameters> GetAllAvailableAttributes<T>()
        {
            // Public and private instance fields are both listed; a field named _age becomes the
            // column name age.
            ReportFields = typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(field => new ReportParameters { FieldInfo = field, FieldName = field.Name.TrimStart('_') })
                .ToList();
            return ReportFields;
        }

        public async Task<XlsxResult> CreateReport(ObservableCollection<ReportParameters> xlsSelectedAttributes)
        {
            XlsxResult result = new XlsxResult();
            using (ExcelEngine excelEngine = new ExcelEngine())
            {
                IApplication application = excelEngine.Excel;
                application.DefaultVersion = ExcelVersion.Xlsx;
                IWorkbook workbook = application.Workbooks.Create(1);
                IWorksheet worksheet = workbook.Worksheets[0];

                Stream imageStream = await FileSystem.OpenAppPackageFileAsync("raw_brivevio_marine_ar15.png");
                worksheet.Pictures.AddPicture(1, 1, imageStream, 20, 20);
                worksheet.IsGridLinesVisible = false;

                int column = 1;
                // Headers and data cells use the same IsSelected filter over the same collection,
                // so column N of every row holds the field named in header N.
                foreach (ReportParameters header in xlsSelectedAttributes.Where(x => x.IsSelected))
                {
                    worksheet.Range[1, column].Text = header.FieldName;
                    column++;
                }

                int row = 2;
                column = 1;
                List<ShooterDataModel> shooters = await App.Engine.Database.GetAllMembers();
                foreach (ShooterDataModel shooter in shooters)
                {
                    MemberData member = await MemberData.Convert(shooter);
                    foreach (ReportParameters field in xlsSelectedAttributes.Where(x => x.IsSelected))
                    {
                        // A null field value leaves the cell text null rather than failing.
                        object value = field.FieldInfo.GetValue(member);
                        worksheet.Range[row, column].Text = value?.ToString();
                        column++;
                    }
                    row++;
                    column = 1;
                    member.Dispose();
                }

                MemoryStream stream = new MemoryStream();
                workbook.SaveAs(stream);
                // Rewound so the save service reads the workbook from its first byte.
                stream.Position = 0;

                // Exports made on the same day get the same file name.
                result.FileFolderPath = Path.Combine(Engine.GetPdfPath, "MemberExport_" + DateTime.Now.ToString("yyyyMMdd") + ".xlsx");
                new SaveService().SaveAndView(result.FileFolderPath, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", stream);
                result.Success = true;
                return result;
            }
        }
    }
}
