/*
 * Steps the member page through the member GUIDs in SearchResults, loading the neighbour of the
 * current member, and resets the page to return to the search. Each step finds the current
 * member's RowGuid in that list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Database.Models;
using PrinoVex.Services;
using PrinoVex.Send;

namespace PrinoVex.ViewModels
{
    public partial class MemberPageViewModel : ObservableObject
    {

        [RelayCommand] public async Task MemberBackToSearch()
        {
            ShooterDataModel newData = new ShooterDataModel { Naam = "no results" };  // empty data
            await MemberDataUpdate(newData);
        }

        [RelayCommand] public async Task MemberGotoNext()
        {
            // If the current member is not in SearchResults, IndexOf gives -1, so this lands on
            // the first result; with three results and the current one at position 2, it gives 3
            // and stops.
            int index = SearchResults.IndexOf(MemberData.RowGuid) + 1;

            if (index >= SearchResults.Count)
                return;

            ShooterDataModel newMemberData = await App.Engine.Database.GetMemberDataByMemberGuid(SearchResults[index]);

            // A record with ID 0 counts as no member and leaves the page unchanged.
            if (newMemberData.ID == 0)
                return;

            DataLoading(true);

            await MemberDataUpdate(newMemberData);

            DataLoading(false);

            ComboMemberIDVisible = false;
            EntryMemberIDVisible = true;
        }

        [RelayCommand] public async Task MemberGotoPrev()
        {
            int index = SearchResults.IndexOf(MemberData.RowGuid) - 1;

            if (index < 0)
                return;

            ShooterDataModel newMemberData = await App.Engine.Database.GetMemberDataByMemberGuid(SearchResults[index]);

            if (newMemberData.ID == 0)
                return;

            DataLoading(true);

            await MemberDataUpdate(newMemberData);

            DataLoading(false);

            ComboMemberIDVisible = false;
            EntryMemberIDVisible = true;
        }
    }
}
