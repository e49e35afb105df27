/*
 * Holds the bindable state of the sign-in/out page: member counts, the current booking and member,
 * which control is visible, and a coloured status message. Load must run before SetStatusMessage
 * or Dispose, because only Load creates the delay trigger and subscribes to its event. Each status
 * message shows the grid and arms the trigger with DelayTime. When the trigger raises
 * OnDelayCompleted, the grid is hidden again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Maui.Graphics;
namespace PrinoVex.TrainingRegisterViewModels;

partial class SignInOutPageViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// The toolkit generates a public property with change notification from each field marked
    /// ObservableProperty; the code reads and writes those properties, not the fields.
    /// </summary>
    [ObservableProperty]
    private string membersRegistered;

    [ObservableProperty]
    private string waeponsRegistered;

    [ObservableProperty]
    private string totalMembersRegistered;

    [ObservableProperty]
    private RangeBooking rangeBooking;

    [ObservableProperty]
    private MemberData memberData;

    [ObservableProperty]
    private bool memberOverviewCtrlIsVisible;

    [ObservableProperty]
    private bool registerMemberCtrlIsVisible;

    [ObservableProperty]
    private EnumTrainingMenuItems activeMenuItem;

    [ObservableProperty]
    private bool gridStatusMessageIsVisible;

    [ObservableProperty]
    private string statusMessage;

    [ObservableProperty]
    private Color statusMessageColor;

    [ObservableProperty]
    private Guid lastMemberRowIDScanned;

    [ObservableProperty]
    private DateTime lastMemberRowIDScannedTime;

    [ObservableProperty]
    private int delayTime;

    private TriggerOnDelayCompleted _statusMessageTrigger;

    /// <summary>
    /// Readies the page for the next scan: the status message trigger, the member shown and the
    /// count of members signed in.
    /// </summary>
    public async Task Load()
    {
        // Created only once, so calling Load again does not add a second handler.
        if (_statusMessageTrigger == null)
        {
            _statusMessageTrigger = new TriggerOnDelayCompleted();
            _statusMessageTrigger.OnDelayCompleted += _statusMessageTrigger_OnDelayCompleted;
        }
        // Zero counts as unset, so a nonzero delay assigned before Load is kept.
        if (DelayTime == 0)
            DelayTime = 3000;
        MemberData ??= new MemberData();
        // Exactly one of the two controls is shown at a time.
        RegisterMemberCtrlIsVisible = !MemberOverviewCtrlIsVisible;
        await UpdateMembersRegistered();
    }

    public async Task UpdateMembersRegistered()
    {
        var count = await App.Engine.Database.GetAttendanceCount();
        MembersRegistered = count.ToString();
    }

    public void SetStatusMessage(string message, bool isError)
    {
        // An empty message changes no text, colour or visibility; it only arms the trigger again,
        // so a grid already showing is hidden after the delay.
        if (string.IsNullOrWhiteSpace(message))
        {
            _statusMessageTrigger.SetDelay(DelayTime);
            return;
        }

        // The branches differ only in colour: red for errors, green otherwise.
        if (isError)
        {
            StatusMessageColor = Colors.Red;
            StatusMessage = message;
            GridStatusMessageIsVisible = true;
            _statusMessageTrigger.SetDelay(DelayTime);
        }
        else
        {
            StatusMessageColor = Colors.Green;
            StatusMessage = message;
            GridStatusMessageIsVisible = true;
            _statusMessageTrigger.SetDelay(DelayTime);
        }
    }

    private void _statusMessageTrigger_OnDelayCompleted()
    {
        GridStatusMessageIsVisible = false;
    }

    public void Dispose()
    {
        _statusMessageTrigger.OnDelayCompleted -= _statusMessageTrigger_OnDelayCompleted;
    }
}
