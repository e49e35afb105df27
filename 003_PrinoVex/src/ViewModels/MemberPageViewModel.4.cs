using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Database.Models;
using PrinoVex.Services;
using PrinoVex.Send;

namespace PrinoVex.ViewModels
{
    public partial class MemberPageViewModel : ObservableObject
    {
        [RelayCommand] public async Task<bool> MemberRefund()
        {
            await MailTemplates.SendCashRefundEmail(MemberData);

            await App.Engine.Database.CleanupDeleteMember(MemberData);

            // A failed delete returns false and raises no event, even though the e-mail and
            // cleanup have already run.
            if (!await App.Engine.Database.DeleteMemberData(MemberData.RowGuid))
                return false;

            if (ShooterDataChanged != null)
                ShooterDataChanged.Invoke(this, new EventArgs());

            return true;
        }

        [RelayCommand] public async Task MemberBackToSearch()
        {
            ShooterDataModel newData = new ShooterDataModel { Naam = "no results" };  // empty data
            await MemberDataUpdate(newData);
        }

        [RelayCommand] public async Task MemberGotoNext()
        {
            // When the current member is not in SearchResults, IndexOf gives -1, so this moves to
            // the first result.
            int index = SearchResults.IndexOf(MemberData.RowGuid) + 1;

            if (index >= SearchResults.Count)
                return;

            ShooterDataModel newMemberData = await App.Engine.Database.GetMemberData(SearchResults[index]);

            // An ID of 0 means no member was loaded, so the current member stays on screen.
            if (newMemberData.ID == 0)
                return;

            DataLoading(true);

            await MemberDataUpdate(newMemberData);

            DataLoading(false);

            // After navigating, the member ID is shown in the entry instead of the combo box.
            ComboMemberIDVisible = false;
            EntryMemberIDVisible = true;
        }

        [RelayCommand] public async Task MemberGotoPrev()
        {
            // When the current member is not in SearchResults, IndexOf gives -1, so the index
            // becomes -2 and the check below stops navigation.
            int index = SearchResults.IndexOf(MemberData.RowGuid) - 1;

            if (index < 0)
                return;

            ShooterDataModel newMemberData = await App.Engine.Database.GetMemberData(SearchResults[index]);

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
