using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Toolbar;
using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;

namespace PrinoVex.Tests;

public class ToolbarTests
{
    private static SfToolbar Toolbar(double width, params BaseToolbarItem[] items) => Toolbar(width, null, items);

    private static SfToolbar Toolbar(double width, Action<SfToolbar>? configure, params BaseToolbarItem[] items)
    {
        var toolbar = new SfToolbar();
        configure?.Invoke(toolbar);
        foreach (var item in items)
            toolbar.Items.Add(item);
        UiTestPlatform.Attach(toolbar);
        UiTestPlatform.Layout(toolbar, width, 56);
        return toolbar;
    }

    private static void Tap(SfToolbarItem item)
    {
        var view = item.DefaultView!;
        UiTestPlatform.Tap((IView)view.Parent, view.Bounds.Center);
    }

    [Fact]
    public void ItemsAreLaidOutInARow_AndATouchedItemRaisesTappedAndSelectionChanged()
    {
        var open = new SfToolbarItem { Text = "Open" };
        var save = new SfToolbarItem { Text = "Save" };
        var print = new SfToolbarItem { Text = "Print" };
        var toolbar = Toolbar(400, open, save, print);
        ToolbarTappedEventArgs? tapped = null;
        ToolbarSelectionChangedEventArgs? changed = null;
        toolbar.Tapped += (s, e) => tapped = e;
        toolbar.SelectionChanged += (s, e) => changed = e;

        // Half the default padding before the first item, then the item spacing between items.
        Assert.Equal(10, open.DefaultView!.Frame.X);
        Assert.Equal(open.DefaultView.Frame.Right + toolbar.ItemSpacing, save.DefaultView!.Frame.X);
        Assert.Equal(save.DefaultView.Frame.Right + toolbar.ItemSpacing, print.DefaultView!.Frame.X);

        Tap(save);

        Assert.Same(save, tapped?.NewToolbarItem);
        Assert.Null(tapped?.PreviousToolbarItem);
        Assert.Equal([save], changed?.NewToolbarItems);
        Assert.Same(save, toolbar.SelectedItem);

        Tap(print);
        Assert.Same(save, tapped?.PreviousToolbarItem);
        Assert.Equal([print], changed?.NewToolbarItems);
    }

    [Fact]
    public void AMouseLeavingAnItemForEmptySpaceRaisesExitedWithThatItem()
    {
        var open = new SfToolbarItem { Text = "Open" };
        var toolbar = Toolbar(400, open);
        var events = new List<(SfToolbarItem?, ToolbarItemPointerActions)>();
        toolbar.ItemTouchInteraction += (s, e) => events.Add((e.ToolbarItem, e.PointerActions));
        var layout = (IView)open.DefaultView!.Parent;

        layout.RaiseTouch(new PointerEventArgs(1, PointerActions.Moved, PointerDeviceType.Mouse, open.DefaultView.Bounds.Center));
        layout.RaiseTouch(new PointerEventArgs(1, PointerActions.Moved, PointerDeviceType.Mouse, new Point(390, 28)));

        Assert.Equal([(open, ToolbarItemPointerActions.Entered), (open, ToolbarItemPointerActions.Exited)], events);
    }

    [Fact]
    public void SelectionModes_SingleDeselectClearsOnASecondTap_MultipleTogglesEachItem()
    {
        var bold = new SfToolbarItem { Text = "Bold" };
        var italic = new SfToolbarItem { Text = "Italic" };
        var single = Toolbar(400, t => t.SelectionMode = ToolbarSelectionMode.SingleDeselect, bold, italic);
        Tap(bold);
        Assert.Same(bold, single.SelectedItem);
        Tap(bold);
        Assert.Null(single.SelectedItem);

        var underline = new SfToolbarItem { Text = "Underline" };
        var strike = new SfToolbarItem { Text = "Strike" };
        var multiple = Toolbar(400, t => t.SelectionMode = ToolbarSelectionMode.Multiple, underline, strike);
        IList<SfToolbarItem>? selected = null;
        multiple.SelectionChanged += (s, e) => selected = e.NewToolbarItems;
        Tap(underline);
        Tap(strike);
        Assert.Equal([underline, strike], multiple.SelectedItems);
        Assert.Equal([underline, strike], selected);
        Tap(underline);
        Assert.Equal([strike], multiple.SelectedItems);
        Assert.Equal([strike], selected);
    }

    [Fact]
    public void ExtendedMode_KeepsRoomForTheExtendIconExceptForTheLastItem_AndMovesTheRestToTheExtendedRow()
    {
        // Items are 54.5 wide; with the padding of 20 and spacing 16 the third ends at 215.5.
        SfToolbarItem[] Items(int count) => Enumerable.Range(1, count).Select(i => new SfToolbarItem { Text = "Item" + i }).ToArray();
        void Extended(SfToolbar toolbar) => toolbar.OverflowMode = ToolbarItemOverflowMode.Extended;

        var three = Toolbar(220, Extended, Items(3));
        Assert.Empty(three.MoreItems!);

        var fourItems = Items(4);
        var four = Toolbar(220, Extended, fourItems);
        Assert.Equal(fourItems[2..], four.MoreItems!);
        Assert.IsType<MultiRowLayout>(fourItems[3].DefaultView!.Parent);
        Assert.Equal(56, four.DesiredSize.Height);

        // The extend icon opens the extended row below the items, where a tap reaches the toolbar.
        var extend = four.Children.OfType<ToolbarIconButton>().Single(b => b.IsVisible);
        UiTestPlatform.Tap(extend, new Point(20, 20));
        UiTestPlatform.Layout(four, 220, double.PositiveInfinity);
        Assert.True(four.DesiredSize.Height > 56);
        SfToolbarItem? tapped = null;
        four.Tapped += (s, e) => tapped = e.NewToolbarItem;
        Tap(fourItems[3]);
        Assert.Same(fourItems[3], tapped);
    }

    [Fact]
    public void LiquidGlass_GroupsItemsBetweenSeparators_AndPinsTheSectionsToTheirEdges()
    {
        var back = new SfToolbarItem { Text = "Back", Alignment = ToolbarItemAlignment.Start };
        var cut = new SfToolbarItem { Text = "Cut" };
        var copy = new SfToolbarItem { Text = "Copy" };
        var separator = new SeparatorToolbarItem { StrokeThickness = 2 };
        var paste = new SfToolbarItem { Text = "Paste" };
        var more = new SfToolbarItem { Text = "More", Alignment = ToolbarItemAlignment.End };
        var toolbar = Toolbar(600, t => t.EnableLiquidGlassEffect = true, back, cut, copy, separator, paste, more);

        var cutGroup = (ToolbarGroupLayout)cut.DefaultView!.Parent;
        var pasteGroup = (ToolbarGroupLayout)paste.DefaultView!.Parent;
        Assert.Same(cutGroup, copy.DefaultView!.Parent);
        Assert.NotSame(cutGroup, pasteGroup);
        Assert.Null(separator.DefaultView!.Parent);
        // The separator's room stays between the groups: its thickness and the spacing on both sides.
        Assert.Equal(cutGroup.Frame.Right + 2 * toolbar.ItemSpacing + 2, pasteGroup.Frame.X, 3);
        Assert.Equal(10, ((View)back.DefaultView!.Parent).Frame.X);
        Assert.Equal(590, ((View)more.DefaultView!.Parent).Frame.Right, 3);

        SfToolbarItem? tapped = null;
        toolbar.Tapped += (s, e) => tapped = e.NewToolbarItem;
        Tap(paste);
        Assert.Same(paste, tapped);
    }
}
