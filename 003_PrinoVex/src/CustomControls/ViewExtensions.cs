namespace PrinoVex.CustomControls;

public static class ViewExtensions
{
    public static void SetEnabled(this VisualElement element, bool enabled) => element.IsEnabled = enabled;
}
