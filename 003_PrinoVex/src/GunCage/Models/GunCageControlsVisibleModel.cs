/*
 * Holds the shown or hidden state of nine start page controls of the gun cage and copies it onto
 * the start page view model. Each flag has a static getter and setter that take the model instance
 * explicitly plus three integers by reference, and every one of them ends by writing 0 to the
 * second integer. ApplyToStartPage moves all nine values in one pass through the model's public
 * properties. Both classes run InitializeHandleTable from a static constructor before the type is
 * first used.
 */
using System;

namespace PrinoVex.GunCage.Models
{
    internal partial class GunCageControlsVisibleModel
    {
        /// <summary>
        /// One backing flag per start page control. A new control needs its own flag, a getter, a
        /// setter and a line in ApplyToStartPage, or the view model never receives its value.
        /// </summary>
        private bool registerMemberCtrlIsVisible;
        /// <summary>
        /// Static, so it is shared by every instance of this class. It is separate storage from the
        /// SOD_Ammunition field of the same name.
        /// </summary>
        private static nint[] handleTable;
        private bool memberOverviewCtrlIsVisible;
        private bool weaponsHandoutCtrlIsVisible;
        private bool munitionHandoutCtrlIsVisible;
        private bool targetsHandoutCtrlIsVisible;
        private bool checkoutCtrlIsVisible;
        private bool weaponHandInCtrlIsVisible;
        private bool topUpBalanceCtrlIsVisible;
        private bool salesReceiptCtrlIsVisible;
        /// <summary>
        /// Writes the flag straight into the given model, then sets state to 0. The first and third
        /// arguments are passed by reference but left as they are. A null model throws
        /// NullReferenceException before state changes.
        /// </summary>
        private static void SetWeaponHandInCtrlIsVisible(ref int first, ref int state, ref int third, GunCageControlsVisibleModel model, bool value)
        {
            model.weaponHandInCtrlIsVisible = value;
            state = 0;
        }
        /// <summary>
        /// Reads the flag from the given model and sets state to 0 before returning. For example, a
        /// model whose flag is true yields true with state 0, whatever state held on entry.
        /// </summary>
        private static bool GetWeaponsHandoutCtrlIsVisible(ref int first, ref int state, ref int third, GunCageControlsVisibleModel model)
        {
            bool value = model.weaponsHandoutCtrlIsVisible;
            state = 0;
            return value;
        }
        private static bool GetCheckoutCtrlIsVisible(ref int first, ref int state, ref int third, GunCageControlsVisibleModel model)
        {
            bool value = model.checkoutCtrlIsVisible;
            state = 0;
            return value;
        }
        private static void SetRegisterMemberCtrlIsVisible(ref int first, ref int state, ref int third, GunCageControlsVisibleModel model, bool value)
        {
            model.registerMemberCtrlIsVisible = value;
            state = 0;
        }
        private static void SetMemberOverviewCtrlIsVisible(ref int first, ref int state, ref int third, GunCageControlsVisibleModel model, bool value)
        {
            model.memberOverviewCtrlIsVisible = value;
            state = 0;
        }
        private static void SetTopUpBalanceCtrlIsVisible(ref int first, ref int state, ref int third, GunCageControlsVisibleModel model, bool value)
        {
            model.topUpBalanceCtrlIsVisible = value;
            state = 0;
        }
        private static bool GetMunitionHandoutCtrlIsVisible(ref int first, ref int state, ref int third, GunCageControlsVisibleModel model)
        {
            bool value = model.munitionHandoutCtrlIsVisible;
            state = 0;
            return value;
        }
        private static void SetSalesReceiptCtrlIsVisible(ref int first, ref int state, ref int third, GunCageControlsVisibleModel model, bool value)
        {
            model.salesReceiptCtrlIsVisible = value;
            state = 0;
        }
        /// <summary>
        /// The runtime calls this once, before the first instance is made or any static member is
        /// used, so every helper below runs after InitializeHandleTable. If that call throws, later
        /// use of the type fails with TypeInitializationException.
        /// </summary>
        static GunCageControlsVisibleModel() => InitializeHandleTable();
        private static bool GetTopUpBalanceCtrlIsVisible(ref int first, ref int state, ref int third, GunCageControlsVisibleModel model)
        {
            bool value = model.topUpBalanceCtrlIsVisible;
            state = 0;
            return value;
        }
        private static void SetCheckoutCtrlIsVisible(ref int first, ref int state, ref int third, GunCageControlsVisibleModel model, bool value)
        {
            model.checkoutCtrlIsVisible = value;
            state = 0;
        }
        private static bool GetTargetsHandoutCtrlIsVisible(ref int first, ref int state, ref int third, GunCageControlsVisibleModel model)
        {
            bool value = model.targetsHandoutCtrlIsVisible;
            state = 0;
            return value;
        }
        /// <summary>
        /// Copies the nine values through the model's public properties rather than its fields, so
        /// logic in those getters and in the view model setters runs once per control, in the order
        /// listed. A null model or viewModel throws on the first assignment.
        /// </summary>
        private static void ApplyToStartPage(ref int first, ref int state, ref int third, PrinoVex.GunCage.PageViewModels.StartPageViewModel viewModel, GunCageControlsVisibleModel model)
        {
            viewModel.RegisterMemberCtrlIsVisible = model.RegisterMemberCtrlIsVisible;
            viewModel.MemberOverviewCtrlIsVisible = model.MemberOverviewCtrlIsVisible;
            viewModel.WeaponsHandoutCtrlIsVisible = model.WeaponsHandoutCtrlIsVisible;
            viewModel.MunitionHandoutCtrlIsVisible = model.MunitionHandoutCtrlIsVisible;
            viewModel.TargetsHandoutCtrlIsVisible = model.TargetsHandoutCtrlIsVisible;
            viewModel.CheckoutCtrlIsVisible = model.CheckoutCtrlIsVisible;
            viewModel.WeaponHandInCtrlIsVisible = model.WeaponHandInCtrlIsVisible;
            viewModel.TopUpBalanceCtrlIsVisible = model.TopUpBalanceCtrlIsVisible;
            viewModel.SalesReceiptCtrlIsVisible = model.SalesReceiptCtrlIsVisible;
            // State is zeroed only after all nine copies succeed, so it keeps the caller's value
            // if any copy throws.
            state = 0;
        }
        private static bool GetSalesReceiptCtrlIsVisible(ref int first, ref int state, ref int third, GunCageControlsVisibleModel model)
        {
            bool value = model.salesReceiptCtrlIsVisible;
            state = 0;
            return value;
        }
        private static void SetMunitionHandoutCtrlIsVisible(ref int first, ref int state, ref int third, GunCageControlsVisibleModel model, bool value)
        {
            model.munitionHandoutCtrlIsVisible = value;
            state = 0;
        }
        private static bool GetWeaponHandInCtrlIsVisible(ref int first, ref int state, ref int third, GunCageControlsVisibleModel model)
        {
            bool value = model.weaponHandInCtrlIsVisible;
            state = 0;
            return value;
        }
        private static void SetWeaponsHandoutCtrlIsVisible(ref int first, ref int state, ref int third, GunCageControlsVisibleModel model, bool value)
        {
            model.weaponsHandoutCtrlIsVisible = value;
            state = 0;
        }
        private static bool GetMemberOverviewCtrlIsVisible(ref int first, ref int state, ref int third, GunCageControlsVisibleModel model)
        {
            bool value = model.memberOverviewCtrlIsVisible;
            state = 0;
            return value;
        }
        private static bool GetRegisterMemberCtrlIsVisible(ref int first, ref int state, ref int third, GunCageControlsVisibleModel model)
        {
            bool value = model.registerMemberCtrlIsVisible;
            state = 0;
            return value;
        }
        private static void SetTargetsHandoutCtrlIsVisible(ref int first, ref int state, ref int third, GunCageControlsVisibleModel model, bool value)
        {
            model.targetsHandoutCtrlIsVisible = value;
            state = 0;
        }
    }
    internal partial class SOD_Ammunition
    {
        /// <summary>
        /// Static table for this class alone. It is filled independently of the
        /// GunCageControlsVisibleModel table, even though both share the name.
        /// </summary>
        private static nint[] handleTable;
        /// <summary>
        /// Same one-time static initialization as GunCageControlsVisibleModel, run before
        /// SOD_Ammunition is first used.
        /// </summary>
        static SOD_Ammunition() => InitializeHandleTable();
    }
}
