/*
 * Declares, within the login page, the private set of destinations a login can lead to.
 */
using PrinoVex.CustomControls;
using PrinoVex.Helpers;
using PrinoVex.Interfaces;

namespace PrinoVex.Views;

public partial class LoginPage : BrivevioContentPage, IContentPageBusyIndicator
{
    private enum EnumLoginDestination
    {
        /// <summary>
        /// As the first member, not_set is the default (zero) value until a destination is
        /// assigned.
        /// </summary>
        not_set,
        MemberPage,
        KioskMode,
        Settings,
        GunCage,
        Canteen,
        WeaponsManagement,
        financial_management,
        GunCageDisplay,
        SytarexPage,
    }
}
