/*
 * Part of the MemberPage class: a set of private static factories, each returning a new
 * BindingBase built by Binding.Create from a lambda over MemberPageViewModel. The lambdas are
 * static, so none captures page state, and each names one property path, which Binding.Create
 * turns into a typed binding instead of a string path. The first two read busy-indicator
 * properties of the view model itself; all the rest read one field of MemberData through the
 * null-conditional operator. Each method is independent and builds a fresh object, so the order in
 * which they are called does not matter.
 */
using PrinoVex.ViewModels;
using Microsoft.Maui.Controls;

namespace PrinoVex.Views
{
    public partial class MemberPage : ContentPage
    {
        private static BindingBase CreateBusyIndicatorTitleBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.BusyIndicatorTitle);

        /// <summary>
        /// Like the title binding, this reads straight off the view model with no ?. step, because
        /// there is no intermediate object that could be null.
        /// </summary>
        private static BindingBase CreateBusyIndicatorRunningBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.BusyIndicatorRunning);

        /// <summary>
        /// The ?. makes the whole path yield null while MemberData is null, so the target receives
        /// null instead of the getter throwing; every MemberData binding below follows the same
        /// rule.
        /// </summary>
        private static BindingBase CreateLidNrBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.Lid_nr);

        private static BindingBase CreateAdresBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.Adres);

        private static BindingBase CreatePcBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.PC);

        private static BindingBase CreateWoonplaatsBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.Woonplaats);

        private static BindingBase CreateTelPriveBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.Tel_Prive);

        private static BindingBase CreateMobielBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.Mobiel);

        private static BindingBase CreateEMailBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.E_Mail);

        private static BindingBase CreateBankNrBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.Bank_Nr);

        private static BindingBase CreateContributieBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.Contributie);

        private static BindingBase CreateContributieBetaaldBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.Contributie_Betaald);

        /// <summary>
        /// If a property here is a value type, the ?. lifts the lambda's result to its nullable
        /// form, so the binding yields null rather than a default value before MemberData is set.
        /// </summary>
        private static BindingBase CreateBetDatBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.Bet_Dat);

        private static BindingBase CreateBetPerBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.Bet_per);

        private static BindingBase CreateDatumInschrijvenBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.Datum_inschrijven);

        private static BindingBase CreateDALidBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.D_A_LID);

        private static BindingBase CreateDatLidBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.Dat_Lid);

        private static BindingBase CreateDatEindeBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.Dat_Einde);

        /// <summary>
        /// From here the bindings read the R_-prefixed fields of the same MemberData object, under
        /// the same null rule.
        /// </summary>
        private static BindingBase CreateRelatieBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.Relatie);

        private static BindingBase CreateRNaamBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.R_Naam);

        private static BindingBase CreateRAdresBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.R_Adres);

        private static BindingBase CreateRPcBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.R_PC);

        private static BindingBase CreateRWoonplaatsBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.R_Woonplaats);

        /// <summary>
        /// Each call allocates a new binding, so two targets set up through separate calls hold
        /// separate binding objects.
        /// </summary>
        private static BindingBase CreateRTelefoonnrBinding()
            => Binding.Create(static (MemberPageViewModel viewModel) => viewModel.MemberData?.R_Telefoonnr);
    }
}
