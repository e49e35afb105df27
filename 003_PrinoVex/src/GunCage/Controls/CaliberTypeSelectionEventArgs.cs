/*
 * Stores a caliber type Guid for a selection event, read and written only through static accessors
 * that also set a by-reference flag.
 */
using System;

namespace PrinoVex.GunCage.Controls;

public partial class CaliberTypeSelectionEventArgs : EventArgs {
    private Guid caliberTypeId;

    private static nint[] handles;

    /// <summary>
    /// Leaves second at 1 after a read; the setter below leaves it at 0.
    /// </summary>
    private static Guid GetCaliberTypeId(ref int first, ref int second, ref int third, CaliberTypeSelectionEventArgs args) {
        Guid value = args.caliberTypeId;
        second = 1;
        return value;
    }

    private static void SetCaliberTypeId(ref int first, ref int second, ref int third, CaliberTypeSelectionEventArgs args, Guid value) {
        args.caliberTypeId = value;
        second = 0;
    }

    /// <summary>
    /// Runs InitializeHandles once, before the type is first used.
    /// </summary>
    static CaliberTypeSelectionEventArgs() => InitializeHandles();
}
