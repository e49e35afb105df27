using PrinoVex.Database.Models;
using PrinoVex.Database;
using PrinoVex.Models;
using PrinoVex.Popups;
using PrinoVex.Core;
using PrinoVex.Services;
using Syncfusion.XlsIO;
using IApplication = Syncfusion.XlsIO.IApplication;

namespace PrinoVex.XlsReports;

internal class OverviewAttendance
{
	/// <summary>
	/// Shows the category picker on the page's layout and returns without waiting for a choice.
	/// </summary>
	public static async Task Generate(Layout page)
	{
		GetMemberCategory popup = new();
		popup.HeaderTitle = "Aanwezigheidsoverzicht van ...";
		// Generate runs only once a category is chosen, and its result is discarded.
		popup.OnMemberCategorySelected += async delegate (GetMemberCategory sender, MemberCategories membercategories)
		{
			popup.Dismiss();
			page.Remove(popup);
			await Generate(membercategories.RowGuid);
		};
		await popup.InitializePopup();
		page.Add(popup);
		popup.Show();
	}

	public static async Task<XlsxResult> Generate(Guid memberCategoriesRowGuid)
	{

		XlsxResult result = new();
		DatabaseEngine? engine = App.Engine!.Database;

		MemberCategories membercategories = await App.Engine!.Database.GetMemberCategory(memberCategoriesRowGuid);

		List<ShooterDataModel> members = await engine!.GetAllMembers(membercategories!);

		engine = null;

		//Create an instance of ExcelEngine
		using ExcelEngine excelEngine = new ExcelEngine();

		//Creating a instance of an application
		IApplication application = excelEngine.Excel;
		application.DefaultVersion = ExcelVersion.Xlsx;
		// Create a new workbook
		IWorkbook workbook = excelEngine.Excel.Workbooks.Create(1);

		IWorksheet sheet = workbook.Worksheets[0];

		//Loading the image
		Stream? imageStream = await FileSystem.OpenAppPackageFileAsync("raw_brivevio_marine_ar15.png");


		// The picture sits at row 1, column 1, the same cell as the "Lidnr" header.
		sheet.Pictures.AddPicture(1, 1, imageStream, 20, 20);
		sheet.IsGridLinesVisible = false;

		//Adding text to specified range
		sheet.Range["A1"].Text = "Lidnr";
		sheet.Range["B1"].Text = "Naam";
		sheet.Range["C1"].Text = "Telefoon_prive";
		sheet.Range["D1"].Text = "Telefoon_mobiel";
		sheet.Range["E1"].Text = "Aanwezigheid (#)";
		sheet.Range["F1"].Text = "Email";

		// Row 1 holds the headers, so members start at row 2, one row each in list order.
		int currentrow = 2;

		foreach (ShooterDataModel model in members)
		{
			MemberData data = await MemberData.Convert(model);

			//Adding values to the cell
			sheet.Range["A" + currentrow.ToString()].Number = model.Lid_NR;
			sheet.Range["B" + currentrow.ToString()].Text = data.ShortName;
			sheet.Range["C" + currentrow.ToString()].Text = model.Tel_Prive;
			sheet.Range["D" + currentrow.ToString()].Text = model.Mobiel;

			// Counts attendance from the current year's 1 January at 00:00:01, so a record stamped
			// exactly at midnight on 1 January is outside the range.
			int aantal = await App.Engine!.Database.GetAttendanceHistoryCount(model.RowGuid, new DateTime(DateTime.Now.Year, 1, 1, 0, 0, 1));
			sheet.Range["E" + currentrow.ToString()].Number = aantal;
			sheet.Range["F" + currentrow.ToString()].Text = model.E_Mail;

			// next row
			currentrow++;

			data.Dispose();
			data = null!;

		}

		var stream = new MemoryStream();
		// save to stream before hand
		workbook.SaveAs(stream);
		// Rewind after saving, otherwise the stream is read from its end and nothing is written
		// out.
		stream.Position = 0;
		// The name carries only the date, so a second export on the same day gets the same path.
		result.FileFolderPath = Path.Combine(PrinoVex.Core.Engine.GetPdfPath, "AttendanceOverview_" + DateTime.Now.ToString("yyyyMMdd") + ".xlsx");

		// open file
		SaveService saveService = new();

		saveService.SaveAndView(result.FileFolderPath, 
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", stream);

		result.Success = true;

		return result;
	}


}
