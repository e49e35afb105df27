/*
 * Handles the mobile member page's next-record, search, filter-title and report buttons by
 * delegating to the page view model or the report generator. A blank search clears the filter and
 * shows a red "filter" header title, and tapping that title later clears again and resets the
 * header.
 */
using PrinoVex.Models;
using PrinoVex.XlsReports;
using Microsoft.Extensions.Logging;

namespace PrinoVex.ViewsMobile;

public partial class MemberPage : ContentPage
{
    private async void NextButton_Clicked(object sender, EventArgs args)
    {
        await CheckForSave();
        await _PageViewModel.NextRecord();
    }

    private async void SearchFilter_ButtonClicked(object sender, SearchTextEventArgs search)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(search.SearchText))
            {
                await _PageViewModel.ClearFilter();

                if (headerBarViewModel != null)
                {
                    headerBarViewModel.HeaderTitle = "filter";
                    headerBarViewModel.TitleBackground = Colors.Red;
                }
                return;
            }

            // A non-blank search clears the "filter" marker before searching.
            if (headerBarViewModel != null)
            {
                headerBarViewModel.HeaderTitle = string.Empty;
                headerBarViewModel.TitleBackground = Colors.Transparent;
            }

            switch (search.SearchID)
            {
                // For ID 1, non-numeric text such as "12a" makes int.Parse throw, so no search
                // runs and the catch logs it.
                case 1:
                    // lid-nummer
                    int memberID = int.Parse(search.SearchText);
                    _PageViewModel.SearchMemberID(memberID);
                    break;

                default:
                    // name
                    _PageViewModel.SearchMemberData(search.SearchText);
                    break;
            }
        }
        catch (Exception ex)
        {
            // Errors are logged, not rethrown, because an async void handler has no caller to
            // observe them.
            _Log.LogError(ex, "", Array.Empty<object>());
        }
    }

    private async void HeaderTitle_Clicked(object sender, string Title)
    {
        // Any title other than "filter" is ignored.
        if (Title.CompareTo("filter") == 0)
        {
            await CheckForSave();
            await _PageViewModel.ClearFilter();

            if (headerBarViewModel != null)
            {
                headerBarViewModel.HeaderTitle = string.Empty;
                headerBarViewModel.TitleBackground = Color.FromRgba("dddddd");
            }
        }
    }

    private async void SytarexReport_Clicked(object sender, EventArgs args)
    {
        await SytarexReport.Generate();
    }

}
