namespace Syncfusion.Maui.Toolbar
{
    public class ToolbarTappedEventArgs : EventArgs
    {
        public SfToolbarItem? NewToolbarItem { get; internal set; }

        public SfToolbarItem? PreviousToolbarItem { get; internal set; }
    }

    public class ToolbarSelectionChangedEventArgs : EventArgs
    {
        public IList<SfToolbarItem>? NewToolbarItems { get; internal set; }

        public IList<SfToolbarItem>? OldToolbarItems { get; internal set; }
    }

    public class ToolbarItemTouchInteractionEventArgs : EventArgs
    {
        public SfToolbarItem? ToolbarItem { get; internal set; }

        public ToolbarItemPointerActions PointerActions { get; internal set; }
    }

    public class ToolbarItemLongPressedEventArgs : EventArgs
    {
        public SfToolbarItem? ToolbarItem { get; internal set; }
    }

    internal class ToolbarPropertyChangedEventArgs : EventArgs
    {
        public ToolbarPropertyChangedEventArgs(string propertyName) => PropertyName = propertyName;

        public string PropertyName { get; }

        public object? OldValue { get; set; }
    }
}
