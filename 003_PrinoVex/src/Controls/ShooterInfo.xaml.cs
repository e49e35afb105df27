using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Pages;

namespace PrinoVex.Controls;

public partial class ShooterInfo
{

    /// <summary>
    /// Bindable property with a bool flag determining whether to show detailed item information.
    /// </summary>
    public static readonly BindableProperty DetailedInformationProperty =
        BindableProperty.Create(nameof(DetailedInformation), typeof(bool), typeof(ShooterInfo),
            default(bool));

    /// <summary>
    ///     Bindable property to command to go to shooter information.
    /// </summary>
    public static readonly BindableProperty GoToShooterCommandProperty =
        BindableProperty.Create(nameof(GoToShooterCommand), typeof(IAsyncRelayCommand), typeof(ShooterInfo), null);
}
