/*
 * Looks up a member by numeric ID and shows it: the ID lookup yields a row guid kept in
 * SearchResults, that guid fetches the full member record, and MemberDataUpdate runs between
 * DataLoading(true) and DataLoading(false). With no match, DisabledMember runs instead. Being
 * async void, callers cannot await it.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;

namespace PrinoVex.ViewModels
{
    public partial class MemberPageViewModel : ObservableObject
    {
        public async void SearchMemberID(int memberID)
        {
            SearchResults.Clear();
            ShooterDataModel result = await App.Engine.Database.GetShooterDataByID(memberID);
            // A Guid.Empty row guid counts as no match, leaving SearchResults empty so the else
            // branch runs.
            if (result.RowGuid != Guid.Empty)
            {
                SearchResults.Add(result.RowGuid);
            }

            if (SearchResults.Count > 0)
            {
                ShooterDataModel member = await App.Engine.Database.GetMemberDataByMemberGuid(SearchResults[0]);
                // An ID of 0 ends the search without toggling the loading state.
                if (member.ID == 0)
                {
                    return;
                }

                DataLoading(true);
                await MemberDataUpdate(member);
                DataLoading(false);
                return;
            }
            else
            {
                DataLoading(true);
                await DisabledMember();
                DataLoading(false);
            }
        }
    }
}
