namespace PrinoVex.CustomControls
{
    internal partial class BrivevioEntry : Entry
    {
        private static nint[] methodTable;

        /// <summary>
        /// Records this entry as the engine's last focused control; a later focus replaces it.
        /// </summary>
        private static void RememberFocus(ref int branch, ref int step, ref int reserved, BrivevioEntry entry)
        {
            App.Engine.HadFocus = entry;
            step = 0;
        }

        static BrivevioEntry() => InitializeMethodTable();
    }
}
