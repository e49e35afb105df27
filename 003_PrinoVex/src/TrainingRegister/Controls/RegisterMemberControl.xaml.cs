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
