/*
 * Handles events on the page for enrolling an introduced member. When the on-screen keyboard is
 * confirmed, its text goes into the surname or first-names field of the page view model and the
 * keyboard is hidden. A change in the members list swaps the shared cancellation source and loads
 * that member's info on the main thread. The status message grid can also be hidden.
 */
using PrinoVex.Controls;
using PrinoVex.Interfaces;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    private enum eImageProcessingState
    {
        none = 0,
        processing_id = 1,
        processing_avatar = 2,
        // The steps of reading the ID photo (EnrollMemberIntroduceePage.xaml.cs, ProcessCapturedImage).
        PhotoCapture,
        PhotoLoaded,
        PhotoCompleteFlag,
        RetryAgainFlag,
        PhotoError
    }

    async void OnQwertyKeyboardToggled(QwertyKeyboardControl source)
    {
        // The keyboard title tells which field was being edited; an unmatched title changes
        // nothing.
        switch (source.Title)
        {
            case string value when value.CompareTo("Vul uw achternaam in:") == 0:
                _PageViewModel.Surname = source.Text;
                source.Text = string.Empty;
                source.ShiftToggled = true;  // by default a surname starts with a capital
                _PageViewModel.QwertyKeyboardCtrlIsVisible = false;
                _ = EntryMemberName.Focus();
                _CtsQwerty.Cancel();
                break;
            case string value when value.CompareTo("Vul uw voornamen in:") == 0:
                _PageViewModel.FirstName = source.Text;
                source.Text = string.Empty;
                source.ShiftToggled = true;  // by default a name starts with a capital
                _PageViewModel.QwertyKeyboardCtrlIsVisible = false;
                _ = EntryMemberName.Focus();
                // Only the first-names step fills the matching list, using the members-list token;
                // the keyboard token is cancelled after that finishes.
                await _PageViewModel.ActivateListWithMatchingInBrivevioAdministratieAsync(ListViewMatching, _CtsMembersList.Token);
                _CtsQwerty.Cancel();
                break;
            default:
                break;
        }
    }
    
    private async void OnMembersListChanged(object? sender, int MemberID)
    {
        // Cancels the current source and replaces it, so this selection starts with an uncancelled
        // one.
        _Cts.Cancel();
        _Cts = new CancellationTokenSource();
        await MainThread.InvokeOnMainThreadAsync(() => RetrieveInfoFromMembersListAsync(MemberID));
    }

    private async void HideGridStatusMessage()
    {
        _PageViewModel.GridStatusMessageIsVisible = false;
        _CaptureImageCompleted.SetDelay(500);
    }
}
