/*
 * Exposes one MemberData value as a toolkit-generated property that raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Models;

namespace PrinoVex.ViewModels
{
    internal partial class CheckListsPageViewModel : ObservableObject
    {
        #region Themes

        [ObservableProperty]
        MemberData memberData;
        #endregion
    }
}
