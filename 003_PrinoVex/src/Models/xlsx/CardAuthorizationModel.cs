/*
 * Builds a list of card authorization entries, one for each shooter record, through static steps
 * that share their locals as ref parameters. A state value picks the next step: StartListStep
 * creates the list and the enumerator, while MoveNextStep and AddShooterStep walk through the
 * records. Other steps set exit, resume or state codes. Only ReturnListStep returns the list
 * itself; every other list step returns null.
 */
using System;
using System.Collections.Generic;
using PrinoVex.Database.Models;

namespace PrinoVex.Models.xlsx;

public partial class CardAuthorizationModel
{
    private string vl;

    private string firstNames;

    private string infix;

    private string lastName;

    private string birthDate;

    private static nint[] stateHandlers;

    /// <summary>
    /// Runs once, before the type is first used.
    /// </summary>
    static CardAuthorizationModel()
    {
        InitializeStateHandlers();
    }

    /// <summary>
    /// Sets state to 14 and changes nothing else.
    /// </summary>
    private static List<CardAuthorizationModel> JumpToEndStep(ref int state, ref int exit, ref int resume, Exception exception, ref List<CardAuthorizationModel> result, ref List<ShooterDataModel>.Enumerator enumerator, ref ShooterDataModel shooter, ref DateTime birthDate, List<ShooterDataModel> shooters)
    {
        state = 14;
        return default(List<CardAuthorizationModel>);
    }

    /// <summary>
    /// Creates an empty result list and takes the enumerator of shooters; a null shooters list
    /// throws NullReferenceException here. The enumerator is a struct held by ref, so its position
    /// carries over between steps. State 12 is set without advancing, so the first MoveNext happens
    /// in a later step.
    /// </summary>
    private static List<CardAuthorizationModel> StartListStep(ref int state, ref int exit, ref int resume, Exception exception, ref List<CardAuthorizationModel> result, ref List<ShooterDataModel>.Enumerator enumerator, ref ShooterDataModel shooter, ref DateTime birthDate, List<ShooterDataModel> shooters)
    {
        result = new List<CardAuthorizationModel>();
        enumerator = shooters.GetEnumerator();
        state = 12;
        return default(List<CardAuthorizationModel>);
    }

    /// <summary>
    /// Disposes the enumerator and writes 3 into exit, leaving the result list as it was built.
    /// </summary>
    private static List<CardAuthorizationModel> DisposeEnumeratorStep(ref int state, ref int exit, ref int resume, Exception exception, ref List<CardAuthorizationModel> result, ref List<ShooterDataModel>.Enumerator enumerator, ref ShooterDataModel shooter, ref DateTime birthDate, List<ShooterDataModel> shooters)
    {
        enumerator.Dispose();
        exit = 3;
        return default(List<CardAuthorizationModel>);
    }

    /// <summary>
    /// The field steps that follow each store or return one of the five strings and set exit to 0.
    /// The birth date is kept as text, not as a DateTime.
    /// </summary>
    private static void SetLastNameStep(ref int state, ref int exit, ref int resume, CardAuthorizationModel target, string value)
    {
        target.lastName = value;
        exit = 0;
    }

    private static void SetFirstNamesStep(ref int state, ref int exit, ref int resume, CardAuthorizationModel target, string value)
    {
        target.firstNames = value;
        exit = 0;
    }

    private static string GetLastNameStep(ref int state, ref int exit, ref int resume, CardAuthorizationModel target)
    {
        string value = target.lastName;
        exit = 0;
        return value;
    }

    private static string GetInfixStep(ref int state, ref int exit, ref int resume, CardAuthorizationModel target)
    {
        string value = target.infix;
        exit = 0;
        return value;
    }

    private static void SetInfixStep(ref int state, ref int exit, ref int resume, CardAuthorizationModel target, string value)
    {
        target.infix = value;
        exit = 0;
    }

    private static string GetBirthDateStep(ref int state, ref int exit, ref int resume, CardAuthorizationModel target)
    {
        string value = target.birthDate;
        exit = 0;
        return value;
    }

    private static void SetVlStep(ref int state, ref int exit, ref int resume, CardAuthorizationModel target, string value)
    {
        target.vl = value;
        exit = 0;
    }

    private static string GetVlStep(ref int state, ref int exit, ref int resume, CardAuthorizationModel target)
    {
        string value = target.vl;
        exit = 0;
        return value;
    }

    private static void SetBirthDateStep(ref int state, ref int exit, ref int resume, CardAuthorizationModel target, string value)
    {
        target.birthDate = value;
        exit = 0;
    }

    /// <summary>
    /// Returns the real list. When there are no shooters, the list is empty, not null.
    /// </summary>
    private static List<CardAuthorizationModel> ReturnListStep(ref int state, ref int exit, ref int resume, Exception exception, ref List<CardAuthorizationModel> result, ref List<ShooterDataModel>.Enumerator enumerator, ref ShooterDataModel shooter, ref DateTime birthDate, List<ShooterDataModel> shooters)
    {
        List<CardAuthorizationModel> list = result;
        exit = 0;
        return list;
    }

    /// <summary>
    /// Writes 4 into exit and 17 into resume, and leaves state as it was.
    /// </summary>
    private static List<CardAuthorizationModel> LeaveToFinallyStep(ref int state, ref int exit, ref int resume, Exception exception, ref List<CardAuthorizationModel> result, ref List<ShooterDataModel>.Enumerator enumerator, ref ShooterDataModel shooter, ref DateTime birthDate, List<ShooterDataModel> shooters)
    {
        exit = 4;
        resume = 17;
        return default(List<CardAuthorizationModel>);
    }

    private static string GetFirstNamesStep(ref int state, ref int exit, ref int resume, CardAuthorizationModel target)
    {
        string value = target.firstNames;
        exit = 0;
        return value;
    }

    /// <summary>
    /// Reads the current shooter, which needs an earlier MoveNext that returned true. It then
    /// appends one entry built from VL, Voornamen, Tussenvoegsel and Naam, plus Geb_Dat formatted
    /// as day-month-year; for example, 7 March 2001 becomes "07-03-2001". Finally it advances,
    /// setting state to 13 if another shooter follows or to 15 when none remain.
    /// </summary>
    private static List<CardAuthorizationModel> AddShooterStep(ref int state, ref int exit, ref int resume, Exception exception, ref List<CardAuthorizationModel> result, ref List<ShooterDataModel>.Enumerator enumerator, ref ShooterDataModel shooter, ref DateTime birthDate, List<ShooterDataModel> shooters)
    {
        ShooterDataModel current = enumerator.Current;
        shooter = current;
        List<CardAuthorizationModel> list = result;
        string vL = shooter.VL;
        string voornamen = shooter.Voornamen;
        string tussenvoegsel = shooter.Tussenvoegsel;
        string naam = shooter.Naam;
        birthDate = shooter.Geb_Dat;
        list.Add(new CardAuthorizationModel(vL, voornamen, tussenvoegsel, naam, birthDate.ToString("dd-MM-yyyy")));
        state = (enumerator.MoveNext() ? 13 : 15);
        return default(List<CardAuthorizationModel>);
    }

    /// <summary>
    /// Advances the enumerator and sets state to 13 when a shooter is available or to 15 when none
    /// remain, so an empty list goes straight to 15. If the list was changed after enumeration
    /// began, MoveNext throws InvalidOperationException.
    /// </summary>
    private static List<CardAuthorizationModel> MoveNextStep(ref int state, ref int exit, ref int resume, Exception exception, ref List<CardAuthorizationModel> result, ref List<ShooterDataModel>.Enumerator enumerator, ref ShooterDataModel shooter, ref DateTime birthDate, List<ShooterDataModel> shooters)
    {
        state = (enumerator.MoveNext() ? 13 : 15);
        return default(List<CardAuthorizationModel>);
    }
}
