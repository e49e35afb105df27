/*
 * Searches shooter data with a criteria string and fills SearchResults with the matching row
 * GUIDs, then either starts a new member when nothing matched or loads the first match into the
 * page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Database.Models;

namespace PrinoVex.ViewModels
{
    public partial class MemberPageViewModel : ObservableObject
    {
        public async void SearchMemberData(string searchCriteria)
        {
            SearchResults.Clear(); // Clear existing results before adding new ones

            var data = await App.Engine.Database.GetShooterData(searchCriteria);

            // Load all members into the UI immediately
            foreach (var member in data)
            {
                SearchResults.Add(member.RowGuid);
            }

            if (SearchResults.Count == 0)
            {
                await NewMember();
            }
            else
            {
                // Only the first GUID is fetched in full; a returned member whose ID is 0 is not
                // passed on to MemberDataUpdate.
                var firstMember = await App.Engine.Database.GetMemberDataByMemberGuid(SearchResults[0]);
                if (firstMember.ID != 0)
                {
                    await MemberDataUpdate(firstMember);
                }
            }
        }
    }
}
