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

}
