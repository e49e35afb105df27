/*
 * Carries a search string and an integer search kind for a search event. The public properties and
 * the static accessors read and write the same two fields, so a value set one way is seen the
 * other way.
 */
using System;

namespace PrinoVex.Models;

public partial class SearchTextEventArgs
{
    private string searchText;

    private int searchType;

    private static IntPtr[] methodTable;

    static SearchTextEventArgs() => grfStateBitsUnmanagedFunctionPointerAttribute();

    /// <summary>The type's one-time set-up; it has nothing to prepare.</summary>
    private static void grfStateBitsUnmanagedFunctionPointerAttribute() { }

    public string SearchText { get => searchText; set => searchText = value; }
    /// <summary>
    /// SearchID is backed by the searchType field, the same one GetSearchType and SetSearchType
    /// use.
    /// </summary>
    public int SearchID { get => searchType; set => searchType = value; }

    private static int GetSearchType(ref int a, ref int b, ref int c, SearchTextEventArgs d)
    {
        int result = d.searchType;
        b = 0;
        return result;
    }

    private static void SetSearchType(ref int a, ref int b, ref int c, SearchTextEventArgs d, int value)
    {
        d.searchType = value;
        b = 0;
    }

    private static string GetSearchText(ref int a, ref int b, ref int c, SearchTextEventArgs d)
    {
        string result = d.searchText;
        // This is the only accessor here that leaves a nonzero value, 2, in b.
        b = 2;
        return result;
    }

    private static void SetSearchText(ref int a, ref int b, ref int c, SearchTextEventArgs d, string value)
    {
        d.searchText = value;
        b = 0;
    }
}
