/*
 * Prompts for an ID card; on a true answer it loads the card into the member data and closes if an
 * introducee is allowed, otherwise it re-arms a delay and restarts the camera.
 */
using PrinoVex.Database.Models;
using PrinoVex.ViewModels;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    #region TIMER_TRIGGERED
    async Task CheckForIdDocumentAsync()
    {
        // Cancelling the old source first ends any wait still tied to its token before a fresh one
        // with a 2000 ms timeout replaces it.
        _Cts.Cancel();
        _Cts = new CancellationTokenSource();
        _Cts.CancelAfter(2000);

        var result = await AlertMessageCtrl.WaitForResponse("Houd uw ID-bewijs voor de camera aan de achterkant van de tablet", Colors.Green, _Cts.Token, true);
        if(result == true)
        {
            var data = await IdCardHelper.EvaluateFile();
            await this._PageViewModel.Clear();
            await this._PageViewModel.MemberData.Update(data);
            this._PageViewModel.StatusMessage = await App.Engine.Database.GetAttendanceStatus(introduceeAttendance);
            // Returns without closing, so the page stays open.
            if (await IsMemberAllowedToHaveAnIntroducee(this._PageViewModel.MemberData) == false)
                return;
            await Close();
        }
        else
        {
            _TriggerOnDelayCompleted.SetDelay(2000);
            var result2 = await CameraViewCtrl.StartCameraAsync();
        }
    }
    #endregion
}
