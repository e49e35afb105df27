using PrinoVex.GunCage.PageViewModels;

namespace PrinoVex.GunCage.Models
{
    /// <summary>
    /// The flags as properties, through the getters and setters of GunCageControlsVisibleModel.cs,
    /// so the start page can take a snapshot of its controls and put it back.
    /// </summary>
    internal partial class GunCageControlsVisibleModel
    {
        public GunCageControlsVisibleModel() { }

        public GunCageControlsVisibleModel(StartPageViewModel viewModel)
        {
            RegisterMemberCtrlIsVisible = viewModel.RegisterMemberCtrlIsVisible;
            MemberOverviewCtrlIsVisible = viewModel.MemberOverviewCtrlIsVisible;
            WeaponsHandoutCtrlIsVisible = viewModel.WeaponsHandoutCtrlIsVisible;
            MunitionHandoutCtrlIsVisible = viewModel.MunitionHandoutCtrlIsVisible;
            TargetsHandoutCtrlIsVisible = viewModel.TargetsHandoutCtrlIsVisible;
            CheckoutCtrlIsVisible = viewModel.CheckoutCtrlIsVisible;
            WeaponHandInCtrlIsVisible = viewModel.WeaponHandInCtrlIsVisible;
            TopUpBalanceCtrlIsVisible = viewModel.TopUpBalanceCtrlIsVisible;
            SalesReceiptCtrlIsVisible = viewModel.SalesReceiptCtrlIsVisible;
        }

        public void CopyTo(StartPageViewModel viewModel)
        {
            int a = 0, s = 0, c = 0;
            ApplyToStartPage(ref a, ref s, ref c, viewModel, this);
        }

        public bool RegisterMemberCtrlIsVisible { get { int a = 0, s = 0, c = 0; return GetRegisterMemberCtrlIsVisible(ref a, ref s, ref c, this); } set { int a = 0, s = 0, c = 0; SetRegisterMemberCtrlIsVisible(ref a, ref s, ref c, this, value); } }
        public bool MemberOverviewCtrlIsVisible { get { int a = 0, s = 0, c = 0; return GetMemberOverviewCtrlIsVisible(ref a, ref s, ref c, this); } set { int a = 0, s = 0, c = 0; SetMemberOverviewCtrlIsVisible(ref a, ref s, ref c, this, value); } }
        public bool WeaponsHandoutCtrlIsVisible { get { int a = 0, s = 0, c = 0; return GetWeaponsHandoutCtrlIsVisible(ref a, ref s, ref c, this); } set { int a = 0, s = 0, c = 0; SetWeaponsHandoutCtrlIsVisible(ref a, ref s, ref c, this, value); } }
        public bool MunitionHandoutCtrlIsVisible { get { int a = 0, s = 0, c = 0; return GetMunitionHandoutCtrlIsVisible(ref a, ref s, ref c, this); } set { int a = 0, s = 0, c = 0; SetMunitionHandoutCtrlIsVisible(ref a, ref s, ref c, this, value); } }
        public bool TargetsHandoutCtrlIsVisible { get { int a = 0, s = 0, c = 0; return GetTargetsHandoutCtrlIsVisible(ref a, ref s, ref c, this); } set { int a = 0, s = 0, c = 0; SetTargetsHandoutCtrlIsVisible(ref a, ref s, ref c, this, value); } }
        public bool CheckoutCtrlIsVisible { get { int a = 0, s = 0, c = 0; return GetCheckoutCtrlIsVisible(ref a, ref s, ref c, this); } set { int a = 0, s = 0, c = 0; SetCheckoutCtrlIsVisible(ref a, ref s, ref c, this, value); } }
        public bool WeaponHandInCtrlIsVisible { get { int a = 0, s = 0, c = 0; return GetWeaponHandInCtrlIsVisible(ref a, ref s, ref c, this); } set { int a = 0, s = 0, c = 0; SetWeaponHandInCtrlIsVisible(ref a, ref s, ref c, this, value); } }
        public bool TopUpBalanceCtrlIsVisible { get { int a = 0, s = 0, c = 0; return GetTopUpBalanceCtrlIsVisible(ref a, ref s, ref c, this); } set { int a = 0, s = 0, c = 0; SetTopUpBalanceCtrlIsVisible(ref a, ref s, ref c, this, value); } }
        public bool SalesReceiptCtrlIsVisible { get { int a = 0, s = 0, c = 0; return GetSalesReceiptCtrlIsVisible(ref a, ref s, ref c, this); } set { int a = 0, s = 0, c = 0; SetSalesReceiptCtrlIsVisible(ref a, ref s, ref c, this, value); } }

        // The static constructors of GunCageControlsVisibleModel.cs fill the handle tables.
        private static void InitializeHandleTable() => handleTable = [];
    }

    internal partial class SOD_Ammunition
    {
        private static void InitializeHandleTable() => handleTable = [];
    }
}
