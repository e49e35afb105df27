using PrinoVex.Database.Models;

namespace PrinoVex.Models.xlsx;

/// <summary>
/// The card-authorisation row over the steps of CardAuthorizationModel.cs: the type's set-up, the
/// constructor AddShooterStep calls, the columns of the export (initials, first names, prefix,
/// surname, birth date, in that order) and the list the export asks for.
/// </summary>
public partial class CardAuthorizationModel
{
    private static void InitializeStateHandlers() => stateHandlers = [];

    public CardAuthorizationModel(string vl, string firstNames, string infix, string lastName, string birthDate)
    {
        int state = 0, exit = 0, resume = 0;
        SetVlStep(ref state, ref exit, ref resume, this, vl);
        SetFirstNamesStep(ref state, ref exit, ref resume, this, firstNames);
        SetInfixStep(ref state, ref exit, ref resume, this, infix);
        SetLastNameStep(ref state, ref exit, ref resume, this, lastName);
        SetBirthDateStep(ref state, ref exit, ref resume, this, birthDate);
    }

    public string VL { get { int s = 0, e = 0, r = 0; return GetVlStep(ref s, ref e, ref r, this); } }

    public string FirstNames { get { int s = 0, e = 0, r = 0; return GetFirstNamesStep(ref s, ref e, ref r, this); } }

    public string Infix { get { int s = 0, e = 0, r = 0; return GetInfixStep(ref s, ref e, ref r, this); } }

    public string LastName { get { int s = 0, e = 0, r = 0; return GetLastNameStep(ref s, ref e, ref r, this); } }

    public string BirthDate { get { int s = 0, e = 0, r = 0; return GetBirthDateStep(ref s, ref e, ref r, this); } }

    /// <summary>
    /// One row per shooter, in the order of the list: StartListStep, then MoveNextStep and
    /// AddShooterStep while a shooter is left (state 13), then DisposeEnumeratorStep and
    /// ReturnListStep.
    /// </summary>
    public static List<CardAuthorizationModel> GetCardAuthorizations(List<ShooterDataModel> shooters)
    {
        int state = 0, exit = 0, resume = 0;
        List<CardAuthorizationModel> result = null!;
        List<ShooterDataModel>.Enumerator enumerator = default;
        ShooterDataModel shooter = null!;
        DateTime birthDate = default;
        StartListStep(ref state, ref exit, ref resume, null!, ref result, ref enumerator, ref shooter, ref birthDate, shooters);
        MoveNextStep(ref state, ref exit, ref resume, null!, ref result, ref enumerator, ref shooter, ref birthDate, shooters);
        while (state == 13)
            AddShooterStep(ref state, ref exit, ref resume, null!, ref result, ref enumerator, ref shooter, ref birthDate, shooters);
        DisposeEnumeratorStep(ref state, ref exit, ref resume, null!, ref result, ref enumerator, ref shooter, ref birthDate, shooters);
        return ReturnListStep(ref state, ref exit, ref resume, null!, ref result, ref enumerator, ref shooter, ref birthDate, shooters);
    }
}
