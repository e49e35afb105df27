/*
 * Builds typed MAUI bindings, one per member field, and each reads a property of MemberData on a
 * MemberPageViewModel source. Every method is a static factory that returns a new BindingBase on
 * each call, so no two targets share a binding instance. All the methods follow one shape, so
 * adding a field means adding one more method like these.
 */
using PrinoVex.ViewModels;
using Microsoft.Maui.Controls;

#nullable disable
namespace PrinoVex.ViewsMobile;

public partial class MemberPage : ContentPage
{
    /// <summary>
    /// The path is plain C# instead of a string, so renaming a view-model property breaks the build
    /// instead of leaving a silently empty field. The ?. operator makes the binding yield null
    /// while MemberData is unset, instead of throwing. The static modifier stops the lambda from
    /// capturing page state.
    /// </summary>
    private static BindingBase PostcodeBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.PC);

    private static BindingBase WoonplaatsBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.Woonplaats);

    private static BindingBase TelefoonPriveBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.Tel_Prive);

    private static BindingBase MobielBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.Mobiel);

    private static BindingBase EmailBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.E_Mail);

    private static BindingBase BankNummerBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.Bank_Nr);

    private static BindingBase ContributieBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.Contributie);

    private static BindingBase ContributieBetaaldBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.Contributie_Betaald);

    /// <summary>
    /// As with every factory here, the lambda's return type sets the binding's value type, so this
    /// binding carries whatever type this field has.
    /// </summary>
    private static BindingBase BetaalDatumBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.Bet_Dat);

    private static BindingBase BetaaldPerBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.Bet_per);

    private static BindingBase DatumInschrijvenBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.Datum_inschrijven);

    private static BindingBase DatumAspirantLidBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.D_A_LID);

    private static BindingBase DatumLidBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.Dat_Lid);

    private static BindingBase DatumEindeBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.Dat_Einde);

    /// <summary>
    /// This and the following R_ getters read their values from the same MemberData object as the
    /// member's own fields, not from a separate relation object.
    /// </summary>
    private static BindingBase RelatieBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.Relatie);

    private static BindingBase RelatieNaamBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.R_Naam);

    private static BindingBase RelatieAdresBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.R_Adres);

    private static BindingBase RelatiePostcodeBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.R_PC);

    private static BindingBase RelatieWoonplaatsBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.R_Woonplaats);

    private static BindingBase RelatieTelefoonBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.R_Telefoonnr);

    private static BindingBase RelatieMobielBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.R_Mobiel);

    private static BindingBase VerlofNummerBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.Verlof_NR);

    private static BindingBase GemeenteVanAfgifteBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.Gem_v_Afgifte);

    /// <summary>
    /// The last factory keeps the same null-propagating pattern, so the field reads as null until
    /// MemberData is assigned.
    /// </summary>
    private static BindingBase FunctieBinding() => BindingBase.Create(static (MemberPageViewModel vm) => vm.MemberData?.Functie_BRIVEVIO);
}
