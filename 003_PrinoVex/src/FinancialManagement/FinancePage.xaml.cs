/*
 * Runs a finance screen where a menu control updates the view model's active item. Choosing the
 * year-end report item starts background work that writes sales history to a CSV file and then
 * generates a report.
 */
using PrinoVex.Communication;
using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.FinancialManagement.Controls;
using PrinoVex.FinancialManagement.Models;
using PrinoVex.FinancialManagement.ViewModels;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.PdfReports;

#pragma warning disable CS8618
namespace PrinoVex.FinancialManagement;

public partial class FinancePage : ContentPage
{
    private readonly FinancePageViewModel _PageViewModel;

    public FinancePage()
    {
        InitializeComponent();

        _PageViewModel = new FinancePageViewModel();
        BindingContext = _PageViewModel;

        // The handler runs on every menu click, for the page's lifetime.
        MenuCtrl.OnMenuClicked += MenuIndexChanged;
    }

    private void MenuIndexChanged(object? sender, EnumFinanceMenuItems e)
    {
        // The active item is recorded for every selection, but only the year-end report item
        // starts any work.
        _PageViewModel.ActiveMenuItem = e;

        switch (e)
        {
            case EnumFinanceMenuItems.year_end_report:
                LoadYearEndReport();
                break;
        }
    }

    private void LoadYearEndReport()
    {
        // The task is not awaited, so the click handler returns at once while the export and the
        // report run on the thread pool.
        Task.Run(CreateYearEndReportAsync);
    }

    private async Task CreateYearEndReportAsync()
    {
        // The CSV export is awaited first, so it finishes before report generation begins.
        await ExportToCsv();

        var report = new FinancialYEReport();
        _ = await report.Generate();
    }

    private async Task ExportToCsv()
    {
        var Data = await App.Engine.Database.GetSalesDataHistory();
        var Filename = "year_end_report.csv";
        string Location = Path.Combine(Engine.GetXlsPath, Filename);

        CsvFileHelper.CreateCSV(Data, Location);
    }
}
