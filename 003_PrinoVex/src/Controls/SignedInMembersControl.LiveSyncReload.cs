namespace PrinoVex.Controls;

/// <summary>
/// The list's reloads that the SYTAREX scores page calls after a live-sync attendance change.
/// </summary>
public partial class SignedInMembersControl
{
    /// <summary>
    /// Reads the signed-in members again when reload is set.
    /// </summary>
    public void SetMemberIDs(bool reload)
    {
        if (reload)
            _ = Load();
    }

    /// <summary>
    /// After a deleted attendance the members' views are built again from the database.
    /// </summary>
    public void ResetMemberSettings() => _ = Load();
}
