using PrinoVex.Controls;
using PrinoVex.ViewModels;

namespace PrinoVex.Views
{
    public partial class EnrollMemberIntroduceePage : ContentPage
    {
        /// <summary>
        /// RequestGuarantorScan
        /// Asks for the KNSA card of the accompanying member, or for the lid nummer to be typed in,
        /// and then moves the focus to the member registration control.
        /// </summary>
        private async void RequestGuarantorScan()
        {
            // Awaited so the focus moves only after this prompt returns; the token lets the page
            // cancel the wait.
            await this.AlertMessageCtrl.ShowAlertAsync("Scan de KNSA pas van de begeleider of vul het lid nummer in.", Colors.Green, this._Cts!.Token, true);
            // Sends typed or scanned input to the member number entry.
            this.RegisterMemberCtrl.Focus();
        }
    }
}
