using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.TrainingRegister.Controls;

/// <summary>
/// Identifies a member by member number (typed, keyed on the numeric pad or set by the host) or by
/// the barcode of a membership card, and reports the member to the host page.
/// </summary>
public partial class RegisterMemberControl : ContentView
{
    public delegate void OnMemberIdSubmittedHandler(Guid rowGuid);
    public delegate void OnMemberScannedHandler(int memberID);

    /// <summary>Raised with the member's RowGuid once a member is identified.</summary>
    public event OnMemberIdSubmittedHandler? OnMemberIdSubmitted;
    /// <summary>Raised with the member number once a member is identified.</summary>
    public event OnMemberScannedHandler? OnMemberScanned;
    public event EventHandler<MemberData>? MemberDataReceived;
    public event EventHandler<string>? CardNrDataReceived;
    public event EventHandler? MemberWorkerFlowComplete;

    public static readonly BindableProperty HeaderTextProperty = BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(RegisterMemberControl), "Voer het lidnummer in of scan de pas");
    public static readonly BindableProperty PrivilegedAccessRequiredProperty = BindableProperty.Create(nameof(PrivilegedAccessRequired), typeof(bool), typeof(RegisterMemberControl), false);
    public static readonly BindableProperty NumericControlIsVisibleProperty = BindableProperty.Create(nameof(NumericControlIsVisible), typeof(bool), typeof(RegisterMemberControl), false);
    public static readonly BindableProperty MemberFullNameProperty = BindableProperty.Create(nameof(MemberFullName), typeof(string), typeof(RegisterMemberControl), string.Empty);

    public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
    public bool PrivilegedAccessRequired { get => (bool)GetValue(PrivilegedAccessRequiredProperty); set => SetValue(PrivilegedAccessRequiredProperty, value); }
    public bool NumericControlIsVisible { get => (bool)GetValue(NumericControlIsVisibleProperty); set => SetValue(NumericControlIsVisibleProperty, value); }
    public string MemberFullName { get => (string)GetValue(MemberFullNameProperty); set => SetValue(MemberFullNameProperty, value); }

    public RegisterMemberControl()
    {
        InitializeComponent();
    }

    public void SetFocus() => MemberNumber.Focus();

    public Task Activate()
    {
        ClearForUse();
        return Task.CompletedTask;
    }

    /// <summary>Empties the entry and gives it the focus for the next member.</summary>
    public void ClearForUse()
    {
        MemberNumber.Text = string.Empty;
        MemberFullName = string.Empty;
        SetFocus();
    }

    public void Reset() => ClearForUse();

    /// <summary>Identifies the member with this member number, as if it had been entered.</summary>
    public void SetMemberID(int memberID)
    {
        MemberNumber.Text = memberID.ToString();
        _ = SubmitAsync(MemberNumber.Text);
    }

    private void MemberNumber_Completed(object? sender, EventArgs e) => _ = SubmitAsync(MemberNumber.Text);

    private void ButtonSubmit_Clicked(object? sender, EventArgs e) => _ = SubmitAsync(MemberNumber.Text);

    /// <summary>
    /// A number is a member number; other text is a scanned card, whose digits carry the member
    /// number.
    /// </summary>
    private async Task SubmitAsync(string? text)
    {
        text = text?.Trim();
        if (string.IsNullOrEmpty(text))
            return;

        if (!int.TryParse(text, out int memberID))
        {
            CardNrDataReceived?.Invoke(this, text);
            if (!int.TryParse(new string(text.Where(char.IsDigit).ToArray()), out memberID))
                return;
        }
        ShooterDataModel? shooter = await App.Engine.Database.GetMemberDataByMemberID(memberID, true);

        // An unknown number or card leaves the entry as it is, so it can be corrected.
        if (shooter == null || shooter.RowGuid == Guid.Empty)
            return;

        var memberData = new MemberData();
        await memberData.Update(shooter);
        MemberFullName = memberData.FullName;

        OnMemberScanned?.Invoke(shooter.Lid_NR);
        OnMemberIdSubmitted?.Invoke(shooter.RowGuid);
        MemberDataReceived?.Invoke(this, memberData);
        MemberWorkerFlowComplete?.Invoke(this, EventArgs.Empty);
    }
}
