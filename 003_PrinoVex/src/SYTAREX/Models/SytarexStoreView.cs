namespace PrinoVex.SYTAREX.Models;

/// <summary>
/// Which store of SYTAREX types and calibres a list is read from or written to: the working copy,
/// the full list, or both.
/// </summary>
public enum SytarexStoreView
{
    Work,
    All,
    WorkAndAll
}
