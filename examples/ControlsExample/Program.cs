// Example of the toolbar (part 001) and the radial menu (part 002) without a screen: each is laid
// out, and one item is touched. UiTestPlatform does the platform's part.
using PrinoVex.Tests;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.RadialMenu;
using Syncfusion.Maui.Toolbar;

// A toolbar with three items; "Save" is tapped.
var toolbar = new SfToolbar();
foreach (var text in new[] { "Open", "Save", "Print" })
    toolbar.Items.Add(new SfToolbarItem { Name = text, Text = text });
toolbar.Tapped += (s, e) => Console.WriteLine($"toolbar: tapped {e.NewToolbarItem?.Name}");
toolbar.SelectionChanged += (s, e) => Console.WriteLine($"toolbar: selected {string.Join(", ", e.NewToolbarItems!.Select(i => i.Name))}");
UiTestPlatform.Attach(toolbar);
UiTestPlatform.Layout(toolbar, 400, 56);
var itemsLayout = (Layout)toolbar.Children.OfType<SfInteractiveScrollView>().Single().Content;
foreach (View view in itemsLayout)
    Console.WriteLine($"toolbar: item at {view.Frame}");
UiTestPlatform.Tap(itemsLayout, ((View)itemsLayout[1]).Frame.Center);

// A radial menu with four items; it is opened and "Save" is tapped.
var menu = new SfRadialMenu();
foreach (var text in new[] { "Print", "Mail", "Save", "Undo" })
{
    var item = new SfRadialMenuItem { Text = text };
    item.ItemTapped += (s, e) => Console.WriteLine($"radial menu: tapped {((SfRadialMenuItem)s!).Text}");
    menu.Items.Add(item);
}
menu.Opened += (s, e) => Console.WriteLine("radial menu: opened");
UiTestPlatform.Attach(menu);
UiTestPlatform.Layout(menu, 300, 300);
menu.IsOpen = true;
foreach (var item in menu.Items)
    Console.WriteLine($"radial menu: {item.Text} centred at {item.Frame.Center}");
UiTestPlatform.Tap((IView)menu.Items[2].Parent, menu.Items[2].Frame.Center);
