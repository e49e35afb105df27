using CommunityToolkit.Mvvm.ComponentModel;

namespace PrinoVex.ViewModels;

internal partial class EmailQueuePageViewModel : ObservableObject
{

}
