using PrinoVex.Enums;

namespace PrinoVex.Controls;

public partial class IdCardSelectorControl
{
    public void Hide() => IsVisible = false;

    public GlobalDefaults.eIdTypes SelectedIdType() => IdType;
}
