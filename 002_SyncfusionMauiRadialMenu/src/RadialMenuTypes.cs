using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Syncfusion.Maui.RadialMenu
{
    /// <summary>How the items share the rim: one sector each, or VisibleSegmentsCount sectors placed by SegmentIndex.</summary>
    public enum LayoutType
    {
        Default,
        Custom,
    }

    /// <summary>Where the center button sits.</summary>
    internal enum CenterButtonPlacement
    {
        Center,
    }

    /// <summary>The items of a radial menu.</summary>
    public class RadialMenuItemsCollection : ObservableCollection<SfRadialMenuItem>
    {
    }

    /// <summary>The sub items of a radial menu item.</summary>
    public class SubMenuItemsCollection : ObservableCollection<SfRadialMenuItem>
    {
    }

    public class RadialMenuItemEventArgs : EventArgs
    {
    }

    public class ItemTappedEventArgs : EventArgs
    {
    }

    public class OpeningEventArgs : CancelEventArgs
    {
    }

    public class OpenedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : CancelEventArgs
    {
    }

    public class ClosedEventArgs : EventArgs
    {
    }

    public class NavigatingEventArgs : CancelEventArgs
    {
    }

    public class NavigatedEventArgs : EventArgs
    {
    }

    public class CenterButtonBackTappedEventArgs : EventArgs
    {
    }

    public class DragBeginEventArgs : EventArgs
    {
        /// <summary>Where the center button was when the drag began.</summary>
        public Point Position { get; internal set; }

        /// <summary>Set to cancel the drag.</summary>
        public bool Handled { get; set; }
    }

    public class DragEndEventArgs : EventArgs
    {
        public Point OldValue { get; internal set; }

        public Point NewValue { get; internal set; }

        /// <summary>Set to put the center button back where the drag began.</summary>
        public bool Handled { get; set; }
    }

    /// <summary>The radial menu's theme resources: the hover, press and disabled colours its views take by key.</summary>
    public class SfRadialMenuStyle : ResourceDictionary
    {
        public SfRadialMenuStyle()
        {
            Add("SfRadialMenuRearViewHoveredColor", Color.FromRgba(0.28, 0.27, 0.31, 0.08));
            Add("SfRadialMenuRearViewPressedColor", Color.FromRgba(0.28, 0.27, 0.31, 0.12));
            Add("SfRadialMenuDisabledItemColor", Color.FromRgba(0.28, 0.27, 0.31, 0.38));
        }
    }
}
