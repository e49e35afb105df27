using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using PrinoVex.SYTAREX.Models;
using PrinoVex.Models;

namespace PrinoVex.Printers.Models;

public partial class PrintLabelData : ObservableObject
{
    /// <summary>
    /// The toolkit generates public SytarexResult, SytarexType and MemberData properties that raise change
    /// notifications for the screen.
    /// </summary>
    [ObservableProperty] private SytarexResults sytarexResult;
    [ObservableProperty] private SytarexTypeModel sytarexType;

    [ObservableProperty] private MemberData memberData;
}
