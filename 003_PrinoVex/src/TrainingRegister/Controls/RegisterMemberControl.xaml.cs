namespace PrinoVex.TrainingRegister.Controls;

/// <summary>
/// Identifies a member: the card reader types the member number into the entry (as a keyboard
/// does) and ends it with Enter, or the member types it. A whole number is handed on through
/// OnMemberIdSubmitted.
/// </summary>
public partial class RegisterMemberControl : ContentView
{
    public static readonly BindableProperty PrivilegedAccessRequiredProperty =
        BindableProperty.Create(nameof(PrivilegedAccessRequired), typeof(bool), typeof(RegisterMemberControl), false);

    public static readonly BindableProperty HeaderTextProperty =
        BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(RegisterMemberControl), "Scan uw pas of voer uw lidnummer in");
    public static readonly BindableProperty NumericControlIsVisibleProperty =
        BindableProperty.Create(nameof(NumericControlIsVisible), typeof(bool), typeof(RegisterMemberControl), false);
    public static readonly BindableProperty MemberFullNameProperty =
        BindableProperty.Create(nameof(MemberFullName), typeof(string), typeof(RegisterMemberControl), string.Empty);

    public event Action<int>? OnMemberIdSubmitted;

    public RegisterMemberControl()
    {
        InitializeComponent();
    }

    public bool PrivilegedAccessRequired
    {
        get => (bool)GetValue(PrivilegedAccessRequiredProperty);
        set => SetValue(PrivilegedAccessRequiredProperty, value);
    }

    public string HeaderText
    {
        get => (string)GetValue(HeaderTextProperty);
        set => SetValue(HeaderTextProperty, value);
    }

    /// <summary>Shows the on-screen number pad, which types into the entry.</summary>
    public bool NumericControlIsVisible
    {
        get => (bool)GetValue(NumericControlIsVisibleProperty);
        set => SetValue(NumericControlIsVisibleProperty, value);
    }

    /// <summary>The name of the member being registered, shown under the entry.</summary>
    public string MemberFullName
    {
        get => (string)GetValue(MemberFullNameProperty);
        set => SetValue(MemberFullNameProperty, value);
    }

    /// <summary>Hands on this member number, as if it had been scanned.</summary>
    public void SetMemberID(int memberId)
    {
        OnMemberIdSubmitted?.Invoke(memberId);
    }

    public void Reset() => ClearForUse();

    public Task Activate()
    {
        ClearForUse();
        return Task.CompletedTask;
    }

    private void MemberNumber_Completed(object? sender, EventArgs e)
    {
        if (int.TryParse(MemberNumber.Text?.Trim(), out int memberId))
        {
            OnMemberIdSubmitted?.Invoke(memberId);
        }
        MemberNumber.Text = string.Empty;
    }

    public void ClearForUse()
    {
        MemberNumber.Text = string.Empty;
        SetFocus();
    }

    public void SetFocus()
    {
        MemberNumber.Focus();
    }
}
