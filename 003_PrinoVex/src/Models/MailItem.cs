/*
 * Holds a mail recipient and subject that notify bindings when changed.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace PrinoVex.Models;

public partial class MailItem : ObservableObject
{
    [ObservableProperty]
    private string to;

    [ObservableProperty]
    private string subject;
}
