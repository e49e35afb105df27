/*
 * Holds bindable state for a weapons management page: the active menu item, a flag, and the data,
 * visibility and size of an attendance popup. Every setter goes through SetProperty, which stores
 * the value and raises PropertyChanged only when it differs, so bound views refresh. The
 * properties do not depend on each other, and the callers set each one.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.WeaponsManagement;
using PrinoVex.WeaponsManagement.Models;

namespace PrinoVex.WeaponsManagementViewModels;

internal class WeaponsManagementPageViewModel : ObservableObject
{
    private EnumWeaponMenuItems _activeWeaponsMenueItem;
    private bool _isWeaponsInCage;
    private MemberData _popupMemberData;
    private Attendance _popupAttendanceData;
    private bool _popupAttendanceIsVisible;
    private double _popupHeight;
    private double _popupWidth;

    public EnumWeaponMenuItems ActiveMenuItem
    {
        get => _activeWeaponsMenueItem;
        set => SetProperty(ref _activeWeaponsMenueItem, value);
    }

    public bool WeaponsManager
    {
        get => _isWeaponsInCage;
        set => SetProperty(ref _isWeaponsInCage, value);
    }

    public MemberData PopupMemberData
    {
        get => _popupMemberData;
        set => SetProperty(ref _popupMemberData, value);
    }

    public Attendance PopupAttendanceData
    {
        get => _popupAttendanceData;
        set => SetProperty(ref _popupAttendanceData, value);
    }

    /// <summary>
    /// Kept apart from the popup data, so assigning PopupAttendanceData or PopupMemberData does not
    /// show the popup by itself.
    /// </summary>
    public bool PopupAttendanceIsVisible
    {
        get => _popupAttendanceIsVisible;
        set => SetProperty(ref _popupAttendanceIsVisible, value);
    }

    /// <summary>
    /// Any double, including zero or a negative value, is stored and passed to bindings without
    /// checks.
    /// </summary>
    public double PopupHeight
    {
        get => _popupHeight;
        set => SetProperty(ref _popupHeight, value);
    }

    public double PopupWidth
    {
        get => _popupWidth;
        set => SetProperty(ref _popupWidth, value);
    }
}
