/*
 * Holds three observable report parameters (a field name, a selection flag and a reflected field),
 * each behind a property whose getter and setter call static helpers that take the owning
 * instance. A setter first runs a Compare helper, which writes a per-property base number into
 * state when the new value differs from the stored one, and base plus one when it is equal. Only
 * on the base number does the setter call the Changing hook and then the Write helper, so
 * assigning an equal value raises no notifications.
 */
using System.Collections.Generic;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PrinoVex.XlsReports.Models;

/// <summary>
/// ViewModel-klasse die de gebruikersinvoerparameters bijhoudt voor XLS-rapporten.
/// </summary>
public partial class ReportParameters : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
    private string fieldName;

    public string FieldName
    {
        get
        {
            int state = 0, result = 0, unused = 0;
            return ReadFieldName(ref state, ref result, ref unused, this);
        }
        set
        {
            int state = 0, result = 0, unused = 0;
            CompareFieldName(ref state, ref result, ref unused, this, value);
            // 6 is the FieldName base from CompareFieldName: with fieldName "Total", assigning
            // "Total" gives 1*1+6 = 7 and nothing happens, while assigning "Sum" gives 0*1+6 = 6,
            // so the field is written and both notifications fire.
            if (state == 6)
            {
                // The Changing hooks only reset result and alter no field, so the Write call that
                // follows is the only step that changes the object.
                OnFieldNameChanging(ref state, ref result, ref unused, this, value);
                WriteFieldName(ref state, ref result, ref unused, this, value);
            }
        }
    }

    private bool isSelected;

    public bool IsSelected
    {
        get
        {
            int state = 0, result = 0, unused = 0;
            return ReadIsSelected(ref state, ref result, ref unused, this);
        }
        set
        {
            int state = 0, result = 0, unused = 0;
            CompareIsSelected(ref state, ref result, ref unused, this, value);
            // 10 is the IsSelected base from CompareIsSelected, so only a flag that actually flips
            // is written and announced.
            if (state == 10)
            {
                OnIsSelectedChanging(ref state, ref result, ref unused, this, value);
                WriteIsSelected(ref state, ref result, ref unused, this, value);
            }
        }
    }

    private System.Reflection.FieldInfo fieldInfo;

    public global::System.Reflection.FieldInfo FieldInfo
    {
        get
        {
            int state = 0, result = 0, unused = 0;
            return ReadFieldInfo(ref state, ref result, ref unused, this);
        }
        set
        {
            int state = 0, result = 0, unused = 0;
            CompareFieldInfo(ref state, ref result, ref unused, this, value);
            // 2 is the FieldInfo base from CompareFieldInfo; assigning null while the field is
            // already null compares equal, gives 3, and raises nothing.
            if (state == 2)
            {
                OnFieldInfoChanging(ref state, ref result, ref unused, this, value);
                WriteFieldInfo(ref state, ref result, ref unused, this, value);
            }
        }
    }

    private static nint[] stateTable;

    private static string ReadFieldName(ref int state, ref int result, ref int unused, ReportParameters owner)
    {
        var currentName = owner.fieldName;
        result = 0;
        return currentName;
    }

    private static void OnIsSelectedChanging(ref int state, ref int result, ref int unused, ReportParameters owner, bool value)
    {
        result = 0;
    }

    private static void WriteFieldInfo(ref int state, ref int result, ref int unused, ReportParameters owner, System.Reflection.FieldInfo value)
    {
        // PropertyChanging is raised before the assignment, so listeners still see the old value;
        // PropertyChanged follows it, so listeners see the new value.
        owner.OnPropertyChanging(nameof(FieldInfo));
        owner.fieldInfo = value;
        owner.OnPropertyChanged(nameof(FieldInfo));
        result = 0;
    }

    private static void WriteFieldName(ref int state, ref int result, ref int unused, ReportParameters owner, string value)
    {
        owner.OnPropertyChanging(nameof(FieldName));
        owner.fieldName = value;
        owner.OnPropertyChanged(nameof(FieldName));
        result = 0;
    }

    private static bool ReadIsSelected(ref int state, ref int result, ref int unused, ReportParameters owner)
    {
        var currentSelection = owner.isSelected;
        result = 0;
        return currentSelection;
    }

    private static void OnFieldInfoChanging(ref int state, ref int result, ref int unused, ReportParameters owner, System.Reflection.FieldInfo value)
    {
        result = 0;
    }

    private static System.Reflection.FieldInfo ReadFieldInfo(ref int state, ref int result, ref int unused, ReportParameters owner)
    {
        var currentInfo = owner.fieldInfo;
        // Unlike the other helpers this sets result to 1, but the FieldInfo getter does not read
        // result and returns only the field.
        result = 1;
        return currentInfo;
    }

    private static void OnFieldNameChanging(ref int state, ref int result, ref int unused, ReportParameters owner, string value)
    {
        result = 0;
    }

    private static void CompareFieldInfo(ref int state, ref int result, ref int unused, ReportParameters owner, System.Reflection.FieldInfo value)
    {
        // The default comparer treats two nulls as equal and otherwise relies on the object's own
        // Equals.
        var nextState = (global::System.Collections.Generic.EqualityComparer<global::System.Reflection.FieldInfo>.Default.Equals(owner.fieldInfo, value) ? 1 : 0) * 1 + 2;
        state = nextState;
    }

    private static void WriteIsSelected(ref int state, ref int result, ref int unused, ReportParameters owner, bool value)
    {
        owner.OnPropertyChanging(nameof(IsSelected));
        owner.isSelected = value;
        owner.OnPropertyChanged(nameof(IsSelected));
        result = 0;
    }

    private static void CompareFieldName(ref int state, ref int result, ref int unused, ReportParameters owner, string value)
    {
        // The default string comparer is ordinal and case-sensitive, so replacing "Total" with
        // "total" counts as a change and is written.
        var nextState = (global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(owner.fieldName, value) ? 1 : 0) * 1 + 6;
        state = nextState;
    }

    private static void CompareIsSelected(ref int state, ref int result, ref int unused, ReportParameters owner, bool value)
    {
        var nextState = (global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(owner.isSelected, value) ? 1 : 0) * 1 + 10;
        state = nextState;
    }

    /// <summary>
    /// Runs once, before the first use of the type.
    /// </summary>
    static ReportParameters() => InitializeTypeState();

    /// <summary>The type's one-time set-up; it has nothing to prepare.</summary>
    private static void InitializeTypeState() { }
}
