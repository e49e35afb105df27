/*
 * Handles the member page's navigation and search events. The header action opens the email queue
 * page. Previous and next first await CheckForSave, then ask the view model to move records. A
 * search clears the filter, resets the header bar, runs a text or ID search, and then marks the
 * header as filtered.
 */
using System;
using System.Net.Http.Json;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.ListView;
using Microsoft.Maui.Layouts;
using Microsoft.Extensions.Logging;
using PrinoVex.Models;
using PrinoVex.ViewModels;

namespace PrinoVex.Views;

public partial class MemberPage : ContentPage
{
    //  PUBLIC
    public async void OnHeaderActionClicked(object? sender, global::System.EventArgs e)
    {
        await Navigation.PushAsync(new EmailQueuePage());
    }

    public async void OnPreviousClicked(object? sender, global::System.EventArgs e)
    {
        // The save check finishes before the view model changes record, so the current record is
        // checked before it is left.
        await CheckForSave();
        await _PageViewModel.PreviousRecord();
    }

    public async void OnNextClicked(object? sender, global::System.EventArgs e)
    {
        await CheckForSave();
        await _PageViewModel.NextRecord();
    }

    public async void SearchTextEventHandler(object sender, PrinoVex.Models.SearchTextEventArgs search)
    {
        // Blank or whitespace text returns early, leaving the current filter and header untouched.
        if (string.IsNullOrWhiteSpace(search.SearchText))
            return;

        await _PageViewModel.ClearFilter();

        if (headerBarViewModel != null)
        {
            headerBarViewModel.HeaderTitle = string.Empty;
            headerBarViewModel.TitleBackground = Colors.Transparent;
        }

        // SearchID 0 searches member data by text and 1 treats the text as a member ID; any other
        // value runs no search.
        switch (search.SearchID)
        {
            case 0:
                _PageViewModel.SearchMemberData(search.SearchText);
                break;
            case 1:
                try
                {
                    // int.Parse throws on text such as "12a" or on numbers outside the Int32
                    // range. The exception is logged and no ID search runs.
                    int memberID = int.Parse(search.SearchText);
                    _PageViewModel.SearchMemberID(memberID);
                }
                catch (Exception ex)
                {
                    _Log.LogError(ex, "");
                }
                break;
        }

        // The red "filter" header is set after every non-blank search, whichever case ran.
        if (headerBarViewModel != null)
        {
            headerBarViewModel.HeaderTitle = "filter";
            headerBarViewModel.TitleBackground = Colors.Red;
        }
    }
}
