/*
 * Holds a row identifier and a selected flag on a button, and recolours the button whenever the
 * flag is set. The IsBrivevioButtonSelected setter stores the flag and asks SelectColorBranch for
 * a branch number. It then calls ApplyActiveColor on branch 4 or ApplyDefaultColor otherwise.
 * RowGuid reads and writes the id field through GetId and SetId.
 */
namespace PrinoVex.CustomControls
{
    internal partial class BrivevioButton : Button
    {
        private Guid id;
        /// <summary>
        /// Set to an empty array by the static constructor.
        /// </summary>
        private static nint[] methodTable;

        private static void ApplyActiveColor(ref int branch, ref int step, ref int reserved, bool value, BrivevioButton button)
        {
            button.BackgroundColor = Colors.Green;
            step = 0;
        }

        private static void SetId(ref int branch, ref int step, ref int reserved, BrivevioButton button, Guid value)
        {
            button.id = value;
            step = 0;
        }

        private static void ApplyDefaultColor(ref int branch, ref int step, ref int reserved, bool value, BrivevioButton button)
        {
            // Falls back to Transparent when there is no current application or the Primary
            // resource is not a Color.
            button.BackgroundColor = Application.Current?.Resources["Primary"] as Color ?? Colors.Transparent;
            step = 0;
        }

        private static Guid GetId(ref int branch, ref int step, ref int reserved, BrivevioButton button)
        {
            Guid value = button.id;
            step = 2;
            return value;
        }

        private static void SelectColorBranch(ref int branch, ref int step, ref int reserved, bool value, BrivevioButton button)
        {
            int offset;
            if (value) offset = 0; else
            {
                offset = 1;
            }
            // Maps true to 0 * 1 + 4 = 4 and false to 1 * 1 + 4 = 5; the selected-flag setter
            // treats only 4 as the active case.
            int target = offset * 1 + 4;
            branch = target;
        }

        static BrivevioButton() => InitializeMethodTable();

        private static void InitializeMethodTable() => methodTable = [];

        private bool isBrivevioButtonSelected;

        public Guid RowGuid
        {
            get
            {
                int branch = 0, step = 0, reserved = 0;
                return GetId(ref branch, ref step, ref reserved, this);
            }
            set
            {
                int branch = 0, step = 0, reserved = 0;
                SetId(ref branch, ref step, ref reserved, this, value);
            }
        }

        /// <summary>
        /// A selected button shows the active colour; otherwise it takes the app's primary colour.
        /// </summary>
        public bool IsBrivevioButtonSelected
        {
            get => isBrivevioButtonSelected;
            set
            {
                // The field is stored before recolouring, so the getter already reports the new
                // value while the colour is applied; setting the same value again still repaints.
                isBrivevioButtonSelected = value;
                int branch = 0, step = 0, reserved = 0;
                SelectColorBranch(ref branch, ref step, ref reserved, value, this);
                if (branch == 4)
                    ApplyActiveColor(ref branch, ref step, ref reserved, value, this);
                else
                    ApplyDefaultColor(ref branch, ref step, ref reserved, value, this);
            }
        }
    }
}
