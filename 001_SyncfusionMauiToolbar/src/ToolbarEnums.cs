namespace Syncfusion.Maui.Toolbar
{
    /// <summary>How tapping items selects them.</summary>
    public enum ToolbarSelectionMode
    {
        Single,
        SingleDeselect,
        Multiple,
    }

    public enum ToolbarOrientation
    {
        Horizontal,
        Vertical,
    }

    /// <summary>What the toolbar does with items that do not fit.</summary>
    public enum ToolbarItemOverflowMode
    {
        /// <summary>The items scroll.</summary>
        Scroll,

        /// <summary>The items scroll, with backward and forward buttons at the ends.</summary>
        NavigationButtons,

        /// <summary>The items wrap into further rows.</summary>
        MultiRow,

        /// <summary>Items that do not fit go to a second row that an extend icon shows and hides.</summary>
        Extended,

        /// <summary>The items are laid out as they are, and clipped.</summary>
        None,
    }

    /// <summary>
    /// The section an item sits in. The PDF viewer names the sections Leading/Left/Default,
    /// Middle and Trailing/Right: those names are the same three values.
    /// </summary>
    public enum ToolbarItemAlignment
    {
        Start,
        Center,
        End,
        Leading = Start,
        Left = Start,
        Default = Start,
        FlexStart = Start,
        Middle = Center,
        Trailing = End,
        Right = End,
    }

    /// <summary>
    /// The pointer action reported for an item. The first six have the order and values of
    /// Syncfusion.Maui.Core.Internals.PointerActions, so a raw pointer action converts by value;
    /// the other names, as the PDF viewer uses them, are the same values.
    /// </summary>
    public enum ToolbarItemPointerActions
    {
        Pressed,
        Moved,
        Released,
        Cancelled,
        Entered,
        Exited,
        Press = Pressed,
        Down = Pressed,
        PointerPressed = Pressed,
        DraggingActivated = Pressed,
        Hovered = Moved,
        Hover = Moved,
        Over = Moved,
        PointerMoved = Moved,
        Clicked = Moved,
        Enter = Entered,
        Entering = Entered,
        EnteredToItem = Entered,
        PointerEntered = Entered,
        None = Entered,
        Exit = Exited,
        Leave = Exited,
        PointerExited = Exited,
    }

    public enum ToolbarRelativePosition
    {
        Auto,
        Left,
        Top,
        Right,
        Bottom,
    }

    public enum OverlayToolbarBackIconPosition
    {
        Start,
        End,
    }
}
