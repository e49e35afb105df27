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

    /// <summary>
    /// What the label shows: the member, the result, the SYTAREX type, and the member's id in the
    /// QR code.
    /// </summary>
    public string ItemName => MemberData?.FullName;
    public string ItemNumber => SytarexResult?.Result;
    public string Location => SytarexType?.Name;
    public string Uniqueidentifier => MemberData?.RowGuid.ToString();
}
