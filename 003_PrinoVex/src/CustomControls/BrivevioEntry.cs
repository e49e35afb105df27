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

        private static void InitializeMethodTable() => methodTable = [];

        /// <summary>
        /// A focused entry is remembered on the engine, so the on-screen keypads type into it.
        /// </summary>
        public BrivevioEntry()
        {
            Focused += (_, _) =>
            {
                int branch = 0, step = 0, reserved = 0;
                RememberFocus(ref branch, ref step, ref reserved, this);
            };
        }
    }
}
