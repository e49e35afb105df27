using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using System.Threading.Tasks;

namespace PrinoVex.ViewModels
{
    public partial class MemberPageViewModel : ObservableObject
    {
        [ObservableProperty]
        private int _searchSelectedIndex_S_Lid;

        [ObservableProperty]
        private bool _comboMemberIDVisible;

        [ObservableProperty]
        private bool _entryMemberIDVisible;

        [ObservableProperty]
        private MemberData _popupMemberData;

        /// <summary>
        /// Reloads the shown member, falling back to PreviousMemberID when the current record has
        /// ID 0; a lookup that returns ID 0 counts as not found and changes nothing.
        /// </summary>
        private async Task LoadPreviousData()
        {
            int memberId = MemberData.ID;
            if (memberId == 0)
            {
                memberId = PreviousMemberID;
            }
            var data = await App.Engine.Database.GetMemberDataByMemberID(memberId, true);
            if (data.ID != 0)
            {
                await MemberDataUpdate(data);
                // On a hit, the fixed ID entry replaces the member ID combo.
                ComboMemberIDVisible = false;
                EntryMemberIDVisible = true;
            }
        }

        private async Task ReloadSearchResults()
        {
            // Clearing first keeps LoadData from appending onto stale results.
            SearchResults.Clear();
            await LoadData();
        }
    }
}
