/*
 * When a search type is picked, the page builds a one-sheet xlsx workbook with header cells in
 * A1:E1 and an autofilter on them. It fills the rows below from the database's card authorization
 * records, saves the workbook to a fixed file name in the export folder, asks the system to open
 * it, then leaves the page.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Models.xlsx;
using Syncfusion.XlsIO;

namespace PrinoVex.Views;

public partial class ExportToXlsPage : ContentPage
{
    public ExportToXlsPage()
    {
        InitializeComponent();
    }

    private async void ButtonBack_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private async void ComboBoxSearchType_SelectionChanged(object sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
    {
        // The export runs only when the selection is a SearchType; a null combo box or a cleared
        // selection does nothing.
        if (ComboBoxSearchType?.SelectedItem is SearchType)
        {
            using (ExcelEngine excelEngine = new ExcelEngine())
            {
                Syncfusion.XlsIO.IApplication application = excelEngine.Excel;
                application.DefaultVersion = ExcelVersion.Xlsx;
                IWorkbook workbook = application.Workbooks.Create(1);
                IWorksheet sheet = workbook.Worksheets[0];

                sheet.Range["A1"].Text = "Voorletters";
                sheet.Range["B1"].Text = "Voornamen";
                sheet.Range["C1"].Text = "Tussenvoegsel";
                sheet.Range["D1"].Text = "Achternaam";
                sheet.Range["E1"].Text = "Geboortedatum";
                sheet.AutoFilters.FilterRange = sheet.Range["A1:E1"];

                List<ShooterDataModel> shooterDataModels = await App.Engine.Database.GetCardAuthorization();
                List<CardAuthorizationModel> shooters = CardAuthorizationModel.GetCardAuthorizations(shooterDataModels);

                // Data starts at row 2, column 1, below the headers; false keeps property names
                // from being written as a second header row.
                sheet.ImportData(shooters, 2, 1, false);

                string xlsPath = Path.Combine(Engine.GetXlsPath, "pasauthorisatie.xlsx");

                // An earlier export with the same name is replaced.
                if (File.Exists(path: xlsPath))
                {
                    File.Delete(path: xlsPath);
                }

                using (FileStream fileStream = new FileStream(path: xlsPath, FileMode.Create, FileAccess.ReadWrite))
                {
                    workbook.SaveAs(stream: fileStream);
                    await Launcher.OpenAsync(new OpenFileRequest()
                    {
                        File = new ReadOnlyFile(xlsPath)
                    });
                }
            }

            // The page closes only after the file is saved and the open request returns.
            await Navigation.PopAsync();
        }
    }
}
