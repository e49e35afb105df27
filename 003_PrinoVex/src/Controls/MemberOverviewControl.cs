/*
 * A Grid-based view that exposes two bindable properties for a busy indicator, with its look
 * supplied entirely by an application-level style.
 */
using PrinoVex.ViewModels;

namespace PrinoVex.Controls;

public partial class MemberOverviewControl : Grid
{
    public static readonly BindableProperty BusyIndicatorIsBusyProperty = BindableProperty.Create(nameof(BusyIndicatorIsBusy), typeof(bool), typeof(Grid), defaultValue: false);
    public bool BusyIndicatorIsBusy
    {
        get => (bool)GetValue(BusyIndicatorIsBusyProperty);
        set => SetValue(BusyIndicatorIsBusyProperty, value);
    }

    /// <summary>
    /// Unless set, the title reads "Loading...", the same text RangeDetailsPage assigns explicitly.
    /// </summary>
    public static readonly BindableProperty BusyIndicatorTitleProperty = BindableProperty.Create(nameof(BusyIndicatorTitle), typeof(string), typeof(Grid), defaultValue: "Loading...");
    public string? BusyIndicatorTitle
    {
        get => (string)GetValue(BusyIndicatorTitleProperty);
        set => SetValue(BusyIndicatorTitleProperty, value);
    }

    public MemberOverviewControl()
    {
        // The style key must already exist in the running application's resources, or construction
        // fails.
        Style = (Style)Application.Current!.Resources["MemberOverviewControlStyle"];
    }
}
