/*
 * Holds a bindable email subject that raises change notifications when set.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace PrinoVex.ViewModels;

internal partial class EmailServicesViewModel : ObservableObject
{
    [ObservableProperty]
    private string subject;
}
