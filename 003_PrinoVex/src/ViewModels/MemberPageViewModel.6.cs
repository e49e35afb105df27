/*
 * Reacts to member page property changes and runs member commands. Choosing a category copies its
 * ID into MemberData.Type, and the administrator checkbox either asks for confirmation or sets
 * Displayname, using a stored previous state to detect an unchecked-to-checked change. The refund
 * command mails, cleans up and deletes the member, then raises ShooterDataChanged. The count
 * command loads member data under a loading flag and swaps the ID combo for the entry field.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm;
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.ViewModels;

public partial class MemberPageViewModel : ObservableObject
{
    /* SECTION - ASYNC METHODS*/


    private async Task RefreshAvailableMembers()
    {
        IsVisibleSave = MemberData.ID == 0;
        ComboMemberIDVisible = true;
        EntryMemberIDVisible = false;
        // ElementAt(1) takes the second available ID and throws if fewer than two exist.
        MemberData.Lid_nr = AvailableMemberIds.ElementAt(1).ID;
    }

    /* SECTION - PARTIAL VOIDS*/
    // Deze code wordt geactiveerd als er een verandering in de property is geweest


    partial void OnSelectedMemberCategoryChanged(SearchType value)
    {
        if (value is not null)
        {
            MemberData.Type = value.ID.ToString();
        }

    }

    partial void OnCheckboxSystemAdministratorChanged(bool? previousState)
    {
        // Only an unchecked-to-checked change prompts; any other change records the new state and
        // sets Displayname.
        if (CheckboxSystemAdministrator == true && CheckboxSystemAdministrator_PreviousState == false)
        {
            AdministratorDispayMsgBox();
        }
        else
        {
            CheckboxSystemAdministrator_PreviousState = CheckboxSystemAdministrator;
            MemberData.Displayname = CheckboxSystemAdministrator == true ? "administrator" : "";
        }
    }

    private async Task AdministratorDispayMsgBox()
    {
        bool answer = await Shell.Current.DisplayAlert("Administrator rol", "Wilt u lid " + MemberData.Lid_nr + " - " + MemberData.Lastname + " administrator maken nadat u is opgeslagen?", "Ja", "Nee");
        // Reset the value to the state before the changes were made.
        if (answer == false)
        {
            CheckboxSystemAdministrator_PreviousState = false;
            // Setting false re-enters the change handler, whose else branch then clears
            // Displayname.
            CheckboxSystemAdministrator = false;

        }
    }

    [RelayCommand] public async Task<bool> MemberRefund()
    {
        await MailTemplates.SendCashRefundEmail(MemberData);

        await App.Engine.Database.CleanupDeleteMember(MemberData);

        // On failure no event is raised, although the email and cleanup have already run.
        if (!await App.Engine.Database.DeleteMemberData(MemberData.RowGuid))
            return false;

        if (ShooterDataChanged != null)
            ShooterDataChanged.Invoke(this, new EventArgs());

        return true;
    }

    [RelayCommand]
    private async Task GetMemberCount()
    {
        ShooterDataModel member = new();

        DataLoading(true);

        // Existing search results take precedence over the deleted-items flag.
        if (SearchResults.Count > 0)
            await MemberDataUpdate(member);
        else if (ShowDeletedItems)
            await MemberDataUpdate(await App.Engine.Database.GetMemberCountDeleted());
        else
            await MemberDataUpdate(await App.Engine.Database.GetMemberCount());

        ComboMemberIDVisible = false;
        EntryMemberIDVisible = true;
        DataLoading(false);
    }
}
