/*
 * Holds two bindable flags that the toolkit generator turns into properties raising change
 * notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using System.Threading.Tasks;

namespace PrinoVex.ViewModels
{
    public partial class MemberPageViewModel : ObservableObject
    {

        /// <summary>
        /// Exposed as ComboMemberIDVisible and starts false.
        /// </summary>
        [ObservableProperty]
        private bool _comboMemberIDVisible;

        /// <summary>
        /// Exposed as EntryMemberIDVisible, set independently of the combo flag.
        /// </summary>
        [ObservableProperty]
        private bool _entryMemberIDVisible;

    }
}
