using Syncfusion.Maui.RadialMenu;

namespace PrinoVex.Tests;

public class RadialMenuTests
{
    [Fact]
    public void OpeningPlacesTheItemsAroundTheCentre_AndATouchedItemRaisesItemTapped()
    {
        var items = new[] { "Print", "Mail", "Save", "Undo" }.Select(text => new SfRadialMenuItem { Text = text }).ToArray();
        var menu = new SfRadialMenu();
        foreach (var item in items)
            menu.Items.Add(item);
        bool opened = false;
        menu.Opened += (s, e) => opened = true;
        UiTestPlatform.Attach(menu);
        UiTestPlatform.Layout(menu, 300, 300);

        menu.IsOpen = true;
        UiTestPlatform.Layout(menu, 300, 300);

        Assert.True(opened);
        // With StartAngle 0 the first item sits to the left of the centre and the others follow
        // clockwise, at two thirds of the rim's radius (RimRadius 300: 100 from the centre).
        Point[] expected = [new(50, 150), new(150, 50), new(250, 150), new(150, 250)];
        for (int i = 0; i < items.Length; i++)
        {
            Assert.Equal(expected[i].X, items[i].Frame.Center.X, 3);
            Assert.Equal(expected[i].Y, items[i].Frame.Center.Y, 3);
        }

        SfRadialMenuItem? tapped = null;
        foreach (var item in items)
            item.ItemTapped += (s, e) => tapped = (SfRadialMenuItem)s!;
        UiTestPlatform.Tap((IView)items[2].Parent, items[2].Frame.Center);
        Assert.Same(items[2], tapped);

        // A touch outside the rim closes the menu.
        bool closed = false;
        menu.Closed += (s, e) => closed = true;
        UiTestPlatform.Tap((IView)items[2].Parent, new Point(299, 1));
        Assert.True(closed);
        Assert.False(menu.IsOpen);
    }
}
