/*
 * Renders one row of an on-screen keyboard from a comma-separated Keys string and types into the
 * BrivevioEntry that App.Engine reports as having last had focus. Setting Keys splits the string
 * into _KeyboardKeys. Any change to Keys, ShiftCaps or AutoToggleCaps rebuilds the grid of
 * buttons, with one column per key. Every button routes to OnKeyClicked, which edits the entry's
 * text or, for Enter and Shift, raises OnEnter or OnShiftToggled. Taps flip ShiftCaps, and each
 * flip rebuilds the buttons so their captions change case.
 */
using PrinoVex.CustomControls;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrinoVex.Controls
{
    public partial class QwertyKeyboardRowControl : ContentView
    {
        /// <summary>
        /// Both handler types pass the row that raised the event and always receive
        /// EventArgs.Empty.
        /// </summary>
        public delegate void OnShiftToggledHandler(QwertyKeyboardRowControl source, EventArgs eventArgs);
        public delegate void OnEnterHandler(QwertyKeyboardRowControl source, EventArgs eventArgs);

        /// <summary>
        /// Because the binding mode is TwoWay, values set inside the control flow back to a bound
        /// source. This matters most for ShiftCaps, which key taps change.
        /// </summary>
        public static readonly BindableProperty KeysProperty = BindableProperty.Create(
    propertyName: nameof(Keys),
                returnType: typeof(string),
                defaultBindingMode: BindingMode.TwoWay,
                declaringType: typeof(QwertyKeyboardRowControl),
                propertyChanged: KeysPropertyChanged);

        public static readonly BindableProperty ShiftCapsProperty = BindableProperty.Create(
                propertyName: nameof(ShiftCaps),
                returnType: typeof(bool),
                defaultBindingMode: BindingMode.TwoWay,
                declaringType: typeof(QwertyKeyboardRowControl),
                propertyChanged: ShiftCapsPropertyChanged);

        public static readonly BindableProperty AutoToggleCapsProperty = BindableProperty.Create(
                propertyName: nameof(AutoToggleCaps),
                returnType: typeof(bool),
                defaultBindingMode: BindingMode.TwoWay,
                declaringType: typeof(QwertyKeyboardRowControl),
                propertyChanged: AutoToggleCapsPropertyChanged);

        /// <summary>
        /// Filled only by KeysPropertyChanged and read by BuildKeyboard. It stays null until Keys
        /// is first set, so earlier rebuilds leave the grid empty.
        /// </summary>
        private List<string> _KeyboardKeys;
        /// <summary>
        /// Backing fields for the explicit event accessors below. Each field is null whenever no
        /// handler is attached, which is why every raise checks it for null first.
        /// </summary>
        private OnShiftToggledHandler onShiftToggled;
        private OnEnterHandler onEnter;
        public QwertyKeyboardRowControl()
        {
            InitializeComponent();
        }

        private void OnKeyClicked(object sender, EventArgs e)
        {
            // Each key is matched with Contains on its caption, in the order Backspace, Enter,
            // Shift, Space. A caption holding any of these words acts as that key rather than
            // being typed.
            BrivevioButton button = sender as BrivevioButton ?? new BrivevioButton();
            // Keys do nothing unless the field that last had focus is a BrivevioEntry.
            BrivevioEntry entry = App.Engine.HadFocus as BrivevioEntry;

            if (entry == null)
                return;

            if (button.Text.Contains("Backspace"))
            {
                // The guard keeps Substring from getting a negative length. For example, "abc"
                // becomes "ab" and an empty entry is left as it is.
                if (!string.IsNullOrEmpty(entry.Text))
                    entry.Text = entry.Text.Substring(0, entry.Text.Length - 1);
            }
            else if (button.Text.Contains("Enter"))
            {
                if (onEnter != null)
                    onEnter(this, EventArgs.Empty);
            }
            else if (button.Text.Contains("Shift"))
            {
                // The flip happens before the event is raised. Setting ShiftCaps rebuilds the
                // buttons right away, so handlers already see the new state and the recased keys.
                ShiftCaps = !ShiftCaps;
                if (onShiftToggled != null)
                    onShiftToggled(this, EventArgs.Empty);
            }
            else if (button.Text.Contains("Space"))
            {
                entry.Text += " ";
                // Space cancels caps only when AutoToggleCaps is on.
                if (AutoToggleCaps)
                {
                    ShiftCaps = false;
                    if (onShiftToggled != null)
                        onShiftToggled(this, EventArgs.Empty);
                }
            }
            else
            {
                entry.Text += button.Text;
                // Unlike Space, a typed character turns caps off whenever it was on, whatever
                // AutoToggleCaps says. The button's caption was already cased during the last
                // rebuild, so it is typed exactly as shown.
                if (ShiftCaps)
                {
                    ShiftCaps = false;
                    if (onShiftToggled != null)
                        onShiftToggled(this, EventArgs.Empty);
                }
            }

            // Gives focus back to the entry after the tap.
            entry.Focus();
        }

        /// <summary>
        /// Will fire off a event when the shift key is clicked on the key board
        /// </summary>
        public event OnShiftToggledHandler OnShiftToggled
        {
            add
            {
                // Delegate.Combine builds a multicast delegate, so several subscribers can be
                // attached. Delegate.Remove drops one of them and yields null once none are left.
                onShiftToggled = (OnShiftToggledHandler)Delegate.Combine(onShiftToggled, value);
            }
            remove
            {

                onShiftToggled = (OnShiftToggledHandler)Delegate.Remove(onShiftToggled, value);
            }
        }

        /// <summary>
        /// Will fire off a event when the enter key is clicked on the key board
        /// </summary>
        public event OnEnterHandler OnEnter
        {
            add
            {
                onEnter = (OnEnterHandler)Delegate.Combine(onEnter, value);
            }
            remove
            {

                onEnter = (OnEnterHandler)Delegate.Remove(onEnter, value);
            }
        }

        /// <summary>
        /// The lowercase keys that will be represented, CSV format
        /// </summary>
        public string Keys
        {
            get
            {
                return (string)GetValue(KeysProperty);
            }
            set
            {
                SetValue(KeysProperty, value);
            }
        }

        /// <summary>
        /// If all caps is on or not
        /// </summary>
        public bool ShiftCaps
        {
            get
            {
                return (bool)GetValue(ShiftCapsProperty);
            }
            set
            {
                SetValue(ShiftCapsProperty, value);
            }
        }

        /// <summary>
        /// Automatically switches back to lowercase after one keystroke
        /// </summary>
        public bool AutoToggleCaps
        {
            get
            {
                return (bool)GetValue(AutoToggleCapsProperty);
            }
            set
            {
                SetValue(AutoToggleCapsProperty, value);
            }
        }

        private static async void KeysPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            QwertyKeyboardRowControl control = bindable as QwertyKeyboardRowControl;
            if (control == null)
                return;

            // A null value is treated as empty. Splitting "" still yields one empty element, so
            // one blank button is built rather than none.
            string input = newValue as string ?? string.Empty;

            // Spaces are not trimmed. "q, w" gives the keys "q" and " w".
            control._KeyboardKeys = input.Split(',').ToList();

            control.BuildKeyboard();
        }

        private static void ShiftCapsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            QwertyKeyboardRowControl control = bindable as QwertyKeyboardRowControl;
            if (control == null)
                return;

            // Rebuilding is what makes the key captions follow the new caps state.
            control.ShiftCaps = (bool)newValue;
            control.BuildKeyboard();
        }

        private static void AutoToggleCapsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            QwertyKeyboardRowControl control = bindable as QwertyKeyboardRowControl;
            if (control == null)
                return;

            control.BuildKeyboard();
        }

        /// <summary>
        /// Marks the keys whose captions are shown exactly as written, with no change of case, and
        /// whose buttons get a fixed size. The same substring rules apply as in OnKeyClicked.
        /// </summary>
        private bool SpecialKey(string key)
        {
            if (key.Contains("Backspace"))
                return true;
            if (key.Contains("Enter"))
                return true;
            if (key.Contains("Shift"))
                return true;
            if (key.Contains("Space"))
                return true;

            return false;
        }

        /// <summary>
        /// Will construct the markup 
        /// </summary>
        private void BuildKeyboard()
        {
            //  Clear children and definitions
            GridKeyboardKeys.Clear();
            GridKeyboardKeys.RowDefinitions.Clear();
            GridKeyboardKeys.ColumnDefinitions.Clear(); ;

            // The grid is cleared before this check, so a row with no keys shows nothing at all.
            if (_KeyboardKeys == null || _KeyboardKeys.Count == 0)
                return;

            int i = 0;

            //  Start with the first row design
            GridKeyboardKeys.AddRowDefinition(new RowDefinition() { Height = GridLength.Auto });
            // All keys share the single row 0, and key i goes in column i. For example,
            // "q,w,Backspace" gives columns of Auto, Auto and 200 wide.
            while (i < _KeyboardKeys.Count)
            {
                string currentKey = _KeyboardKeys.ElementAt(i);

                // Backspace, Enter and Space get fixed column widths. Shift and ordinary keys size
                // to their content.
                if (currentKey.Contains("Backspace"))
                    GridKeyboardKeys.AddColumnDefinition(new ColumnDefinition() { Width = 200 });
                else if (currentKey.Contains("Enter"))
                    GridKeyboardKeys.AddColumnDefinition(new ColumnDefinition() { Width = 130 });
                else if (currentKey.Contains("Space"))
                    GridKeyboardKeys.AddColumnDefinition(new ColumnDefinition() { Width = 160 });
                else
                    GridKeyboardKeys.AddColumnDefinition(new ColumnDefinition() { Width = GridLength.Auto });

                // With ShiftCaps on, "q" shows as "Q"; with it off, "Q" shows as "q". Special
                // captions such as "Shift" keep their case.
                if (!SpecialKey(currentKey))
                {
                    if (ShiftCaps)
                        currentKey = currentKey.ToUpper();
                    else
                        currentKey = currentKey.ToLower();
                }

                BrivevioButton button = new BrivevioButton()
                {
                    Text = currentKey,
                    RowGuid = Guid.Empty,
                    FontSize = 40
                };

                // Special keys are requested at 80 by 80, whatever width their column has.
                if (SpecialKey(currentKey))
                {
                    button.WidthRequest = 80;
                    button.HeightRequest = 80;
                }

                // Add the click event
                button.Clicked += OnKeyClicked;

                // Each rebuild creates new buttons and wires a handler to each one, after the
                // earlier buttons were cleared from the grid.
                GridKeyboardKeys.Add(button, i, 0);
                i++;
            }
        }
    }
}
