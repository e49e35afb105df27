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
        // This takes the second entry of AvailableMemberIds. It throws ArgumentOutOfRangeException
        // if there are fewer than two entries.
        MemberData.Lid_nr = AvailableMemberIds.ElementAt(1).ID;
    }

    /* SECTION - PARTIAL VOIDS*/
    // Deze code wordt geactiveerd als er een verandering in de property is geweest


    partial void OnSelectedMemberCategoryChanged(SearchType value)
    {
        if (value is not null)
        {
            // A null selection leaves the stored Type as it was.
            MemberData.Type = value.ID.ToString();
        }

    }

    partial void OnCheckboxSystemAdministratorChanged(bool? previousState)
    {
        // The prompt appears only when the checkbox goes from false to true. A null previous
        // state, as set while a member loads, skips it, so loading a member who is already an
        // administrator does not ask. The dialog is started without awaiting it, so this handler
        // returns before the user answers.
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
            // The previous state is set before the checkbox is cleared. Clearing the checkbox
            // re-enters the change handler, which then takes the else branch and also empties
            // Displayname.
            CheckboxSystemAdministrator_PreviousState = false;
            CheckboxSystemAdministrator = false;

        }
    }
}
