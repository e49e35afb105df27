/*
 * Manages member lookup, reactivation and the list of available member IDs for the member page
 * through App.Engine.Database. GetActiveMemberAsync loads the member matching MemberData.Lid_nr,
 * passes it to MemberDataUpdate, then calls RefreshAvailableMembers, which rebuilds
 * AvailableMemberIDs and switches from the entry to the combo.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;

namespace PrinoVex.ViewModels
{
    public partial class MemberPageViewModel : ObservableObject
    {
        [ObservableProperty]
        public partial bool ComboMemberIDVisible { set; get; } = false;
        [ObservableProperty]
        public partial bool EntryMemberIDVisible { set; get; } = true;

        public async Task<bool> Reactivate()
        {
            await App.Engine.Database.ReactivateMemberData(MemberData.RowGuid);
            await LoadData();
            return true;
        }

        public async Task<bool> GetActiveMemberAsync()
        {
            // A member number of zero means none was entered, so no lookup runs and the caller
            // gets false.
            if (MemberData.Lid_nr == 0)
            {
                return false;
            }

            ShooterDataModel data = await App.Engine.Database.GetMemberDataByMemberID(MemberData.Lid_nr, ShowDeletedItems);
            await MemberDataUpdate(data);

            // The entry is shown first, but RefreshAvailableMembers reverses both flags, so a
            // successful call ends with the combo visible.
            ComboMemberIDVisible = false;
            EntryMemberIDVisible = true;

            // Refresh Available members
            await RefreshAvailableMembers();

            return true;
        }

        public async Task RefreshAvailableMembers()
        {
            IEnumerable<int> available_members = await App.Engine.Database.GetAvailableMemberIDs();

            // This work is posted to the main thread before the visibility switch below, so the
            // list is filled before the combo appears.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                AvailableMemberIDs.Clear();
                foreach (int member in available_members)
                {
                    AvailableMemberIDs.Add(new AvailableMemberID { MemberID = member, Name = member.ToString() });
                }
            });

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // Now everything is setup
                ComboMemberIDVisible = true;
                EntryMemberIDVisible = false;
            });

        }
    }
}
