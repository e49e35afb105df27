using System.Collections.ObjectModel;
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.Toolbar
{
    /// <summary>What a toolbar view (the main toolbar or an overlay toolbar) offers its layout and helpers.</summary>
    internal interface IToolbarView
    {
        /// <summary>The main toolbar behind this view, when this view is one.</summary>
        IToolbar? ToolbarView { get; }

        double DefaultPadding { get; set; }

        IList<BaseToolbarItem> ToolbarItems { get; set; }

        ObservableCollection<SfToolbarItem> SelectedItems { get; set; }

        ObservableCollection<BaseToolbarItem>? LeadingItems { get; set; }

        ObservableCollection<BaseToolbarItem>? TrailingItems { get; set; }

        ObservableCollection<BaseToolbarItem>? CenterItems { get; set; }

        SfInteractiveScrollView? ScrollView { get; set; }

        ToolbarOrientation Orientation { get; }

        ToolbarItemOverflowMode OverflowMode { get; }

        ToolbarToolTipSettings? ToolTipSettings { get; }

        double ItemSpacing { get; }

        ToolbarSelectionMode SelectionMode { get; set; }

        double SelectionCornerRadius { get; set; }

        SfToolbarLayout? ToolbarLayout { get; set; }

        SfToolbarItem? SelectedItem { get; set; }

        SfToolbarItem? PreviousSelectedItem { get; set; }

        List<SfToolbarItem> SelectedToolbarItem { get; set; }

        bool EnableLiquidGlassEffect { get; }

        double CornerRadius { get; }

        bool IsRTL { get; }

        void InvokeTappedEvent(SfToolbarItem toolbarItem, SfToolbarItem? previousToolbarItem);

        bool CanRaiseTapCommand();

        void TriggerTapCommand(ToolbarTappedEventArgs tappedEventArgs);

        void TriggerSelectionChangedCommand(ToolbarSelectionChangedEventArgs toolbarSelectionChangedEventArgs);

        void InvokeSelectionChangedEvent(List<SfToolbarItem> newToolbarItems, List<SfToolbarItem>? oldToolbarItems);

        void InvokeTouchEvent(SfToolbarItem? toolbarItem, ToolbarItemPointerActions pointerAction);

        void InvokeLongPressEvent(SfToolbarItem toolbarItem);

        bool CanRaiseTouchCommand();

        bool CanRaiseLongPressCommand();

        void TriggerTouchCommand(ToolbarItemTouchInteractionEventArgs touchedEventArgs);

        void TriggerLongPressCommand(ToolbarItemLongPressedEventArgs longPressedEventArgs);

        bool CanRaiseSelectionChangedCommand();

        void OverlayButtonOnEnterClick();

        SfToolbarItem? GetPreviousSelectedItem();

        void UpdatePreviousSelectedItem(SfToolbarItem? previousSelectedItem);
    }

    /// <summary>What the main toolbar adds for the views and helpers: its layout, overlays and overflow items.</summary>
    internal interface IToolbar
    {
        /// <summary>The items that did not fit and show in the extended row.</summary>
        List<BaseToolbarItem>? MoreItems { get; }

        /// <summary>Whether the extend icon shows; null until the toolbar has measured.</summary>
        bool? IsExtendedIconVisible { get; }

        void InitializeToolbarLayout();

        void ShowOverlayToolbar(ToolbarTappedEventArgs tappedEventArgs);

        void UpdateMoreItemView(SfToolbarItem? selectedItem, SfToolbarItem? previousItem);
    }
}
