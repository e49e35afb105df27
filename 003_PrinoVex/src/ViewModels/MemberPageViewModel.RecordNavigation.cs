/*
 * Moves the member page one record forward or back. When a search has produced results, the step
 * stays within those results. Otherwise the database is asked for the neighbouring member by
 * Lid_nr, with ShowDeletedItems deciding whether deleted members count. A found member is loaded
 * between DataLoading(true) and DataLoading(false), and the member ID is then shown in the entry
 * field instead of the combo.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Database.Models;
using PrinoVex.GunCage.Controls;

namespace PrinoVex.ViewModels
{
    public partial class MemberPageViewModel : ObservableObject
    {
        [RelayCommand]
        public async Task NextRecord()
        {
            // A non-empty result list takes precedence over database order.
            if (SearchResults.Count > 0)
                await GetNextFromSearchResults();
            else
            {
                ShooterDataModel nextMember = await App.Engine.Database.GetNextMember(MemberData.Lid_nr, ShowDeletedItems);

                // An ID of 0 means there is no next member, so the current record and field
                // visibility stay unchanged.
                if (nextMember.ID != 0)
                {
                    DataLoading(true);
                    await MemberDataUpdate(nextMember);
                    DataLoading(false);
                    ComboMemberIDVisible = false;
                    EntryMemberIDVisible = true;
                }
            }
        }

        [RelayCommand]
        public async Task PreviousRecord()
        {
            if (SearchResults.Count > 0)
                await GetPreviousFromSearchResults();
            else
            {
                // As with the forward step, an ID of 0 means there is no previous member.
                ShooterDataModel previousMember = await App.Engine.Database.GetPreviousMember(MemberData.Lid_nr, ShowDeletedItems);

                if (previousMember.ID != 0)
                {
                    DataLoading(true);
                    await MemberDataUpdate(previousMember);
                    DataLoading(false);
                    ComboMemberIDVisible = false;
                    EntryMemberIDVisible = true;
                }
            }
        }

    }
}
