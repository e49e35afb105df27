/*
 * Draws a fixed 40 × 40 label inside a rounded Border and styles it for four states: normal,
 * hover, pressed and disabled. Each state has its own background, text and border colours. The
 * frame's touch listener switches between hover and normal as the pointer enters and leaves. A tap
 * on the label, or a PropertyChanging notification, applies the pressed, disabled or normal style.
 * Setting a Normal or Disabled colour takes effect at once only when the label is in that state.
 * Hover and pressed colours are only stored and are used on the next matching event.
 */
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Core.Internals;
using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;
using System;
using System.Linq.Expressions;

namespace Syncfusion.Maui.PdfViewer
{
    internal class MaterialLabel : ContentView, ITouchListener
    {
        /// <summary>
        /// Updates the visible border only while enabled, and also sets full opacity; when disabled
        /// the new colour waits for the next ApplyNormalStyle.
        /// </summary>
        internal Color NormalBorderColor
        {
            get => m_normalBorderColor;
            set
            {
                this.m_normalBorderColor = value;

                if (this.IsEnabled) {
                    this.CustomFrame.Stroke = value;
                    this.CustomFrame.Opacity = 1;
                }
            }
        }

        /// <summary>
        /// Set by OnTouch on Entered and cleared on Exited or ResetStyleOnDisappearing; it decides
        /// whether leaving the pressed state goes back to hover or to normal.
        /// </summary>
        private bool IsMouseOver = false;

        private Color m_normalBorderColor = Colors.Transparent;

        private Color m_hoverBorderColor = Colors.Transparent;

        private Color m_pressedBorderColor = Colors.Transparent;

        private Color m_disabledBorderColor = Colors.Transparent;

        private Color m_normalBackgroundColor = Colors.Transparent;

        /// <summary>
        /// Translucent tints: an alpha of 20 or 31 out of 255 gives a light wash over what lies
        /// behind.
        /// </summary>
        private Color m_hoverBackgroundColor = Color.FromRgba(73, 69, 79, 20);

        private Color m_pressedBackgroundColor = Color.FromRgba(73, 69, 79, 31);

        private Color m_disabledBackgroundColor = Colors.Transparent;

        private Color m_normalTextColor = Color.FromRgb(103, 80, 164);

        private Color m_hoverTextColor = Color.FromRgb(103, 80, 164);

        private Color m_pressedTextColor = Color.FromRgb(103, 80, 164);

        private Color m_disabledTextColor = Color.FromRgb(103, 80, 164);

        private double m_normalFontSize = 14;

        private float m_cornerRadius = 20;

        internal Border CustomFrame { get; set; }

        internal Label CustomLabel { get; set; }

        internal TapGestureRecognizer? Clicked { get; set; }

        internal bool IsPressed { get => m_isPressed; set => m_isPressed = value; }

        internal Color HoverBorderColor { get => m_hoverBorderColor; set { this.m_hoverBorderColor = value; } }

        internal Color PressedBorderColor { get => m_pressedBorderColor; set { this.m_pressedBorderColor = value; } }

        /// <summary>
        /// Applied at once only while disabled, together with the 0.5 opacity that marks the
        /// disabled state.
        /// </summary>
        internal Color DisabledBorderColor
        {
            get => m_disabledBorderColor;
            set
            {
                this.m_disabledBorderColor = value;

                if (!this.IsEnabled) {
                    this.CustomFrame.Stroke = value;
                    this.CustomFrame.Opacity = 0.5;
                }
            }
        }

        internal Color NormalBackgroundColor
        {
            get => m_normalBackgroundColor;
            set
            {
                this.m_normalBackgroundColor = value;

                if (this.IsEnabled)
                {
                    this.CustomFrame.BackgroundColor = value;
                    this.CustomFrame.Opacity = 1;
                }
            }
        }

        internal Color HoverBackgroundColor { get => m_hoverBackgroundColor; set { this.m_hoverBackgroundColor = value; } }

        internal Color PressedBackgroundColor { get => m_pressedBackgroundColor; set { this.m_pressedBackgroundColor = value; } }

        /// <summary>
        /// Unlike the other Disabled setters, this one writes the colour to the label and not to
        /// the frame.
        /// </summary>
        internal Color DisabledBackgroundColor
        {
            get => m_disabledBackgroundColor;
            set
            {
               this.m_disabledBackgroundColor = value;

                if (!this.IsEnabled) {
                    this.CustomLabel.BackgroundColor = value;
                    this.CustomFrame.Opacity = 0.5;
                }
            }
        }

        internal Color NormalTextColor
        {
            get => m_normalTextColor;
            set
            {
                this.m_normalTextColor = value;

                if (this.IsEnabled) {
                    this.CustomLabel.TextColor = value;
                    this.CustomFrame.Opacity = 1;
                }
            }
        }

        internal Color HoverTextColor { get => m_hoverTextColor; set { this.m_hoverTextColor = value; } }

        internal Color PressedTextColor { get => m_pressedTextColor; set { this.m_pressedTextColor = value; } }

        internal Color DisabledTextColor
        {
            get => m_disabledTextColor;
            set
            {
                this.m_disabledTextColor = value;

                if (!this.IsEnabled) {
                    this.CustomLabel.TextColor = value;
                    this.CustomFrame.Opacity = 0.5;
                }
            }
        }

        /// <summary>
        /// Applied at once whatever the state, since font size does not vary between states.
        /// </summary>
        internal double NormalFontSize
        {
            get => m_normalFontSize;
            set
            {
                this.m_normalFontSize = value;
                CustomLabel.FontSize = value;
            }
        }

        /// <summary>
        /// The radius is cut to a whole number before use, so 20.7 draws as 20; a new
        /// RoundRectangle replaces the old shape.
        /// </summary>
        internal float NormalCornerRadius
        {
            get => m_cornerRadius;
            set
            {
                this.m_cornerRadius = value;
                CustomFrame.StrokeShape = new RoundRectangle { CornerRadius = (int)value };
            }
        }

        private bool m_isPressed = false;

        /// <summary>
        /// Set when a pressed style was applied through the IsPressed change, so the tap that
        /// follows does not apply it a second time.
        /// </summary>
        private bool IsPressedStyleApplied = false;

        internal MaterialLabel()
        {
            CustomFrame = new Border();
            this.CustomLabel = new Label();
            this.Clicked = new TapGestureRecognizer();
            // The tap recognizer sits on the label, while pointer enter and exit come from the
            // frame's touch listener.
            this.CustomLabel.GestureRecognizers.Add(this.Clicked);
            // Runs before any setter, so the frame takes the default 20 radius and the label the
            // default 14 font size.
            this.CustomFrame.StrokeShape = new RoundRectangle { CornerRadius = this.NormalCornerRadius };
            this.CustomLabel.FontSize = NormalFontSize;

            // The view and its frame share the same fixed size, so the border outline matches the
            // area that takes input.
            this.CustomFrame.WidthRequest = 40;
            this.CustomFrame.HeightRequest = 40;
            this.WidthRequest = 40;
            this.HeightRequest = 40;

            this.CustomFrame.Padding = 0;
            this.CustomFrame.Margin = 0;

            this.CustomFrame.BackgroundColor = Colors.Transparent;
            this.CustomFrame.AddTouchListener(this);

            this.PropertyChanging += MaterialButton_PropertyChanging;

            this.Clicked.Tapped += MaterialButton_Pressed;

            this.CustomFrame.Content = this.CustomLabel;
            this.Content = this.CustomFrame;
        }

        /// <summary>
        /// If the pressed style has not been applied yet, a tap applies it; if it has, the tap only
        /// clears the flag, so the next tap applies it again.
        /// </summary>
        private void MaterialButton_Pressed(object sender, EventArgs e)
        {
            if (!IsPressedStyleApplied)
                ApplyPressedStyle();
            else
                IsPressedStyleApplied = false;
        }

        /// <summary>
        /// PropertyChanging fires before the new value is stored, so each check reads the old
        /// state. For example, when IsEnabled is about to leave true, the disabled style is
        /// applied.
        /// </summary>
        private void MaterialButton_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsEnabled":
                    if (this.IsEnabled)
                        ApplyDisabledStyle();
                    else
                        ApplyNormalStyle();
                    break;

                case "IsPressed":
                    // m_isPressed still holds the old value: false means the label is turning
                    // pressed; true means it is being released, and it goes back to hover or
                    // normal depending on where the pointer is.
                    if (!m_isPressed)
                    {
                        ApplyPressedStyle();
                        IsPressedStyleApplied = true;
                    }
                    else
                    {
                        if (IsMouseOver)
                            ApplyMouseOverStyle();
                        else
                            ApplyNormalStyle();
                    }

                    break;

                // IsFocused is read before the change, so the normal style is applied when focus
                // is about to be lost.
                case "IsFocused":
                    if (this.IsFocused)
                        ApplyNormalStyle();

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Resets style when hide or remove the material label element.
        /// </summary>
        /// <remarks>
        /// The <see cref="IsMouseOver"/> value is also reset to false.
        /// </remarks>
        internal void ResetStyleOnDisappearing()
        {
            // Applies the normal style even while disabled; IsMouseOver is cleared so the next
            // release is not treated as still being under the pointer.
            this.ApplyNormalStyle();
            this.IsMouseOver = false;
        }

        private void ApplyNormalStyle()
        {
            this.CustomFrame.BackgroundColor = NormalBackgroundColor;
            this.CustomLabel.TextColor = this.NormalTextColor;
            this.CustomFrame.Stroke = this.NormalBorderColor;
            this.CustomFrame.Opacity = 1;
        }

        private void ApplyDisabledStyle()
        {
            this.CustomFrame.BackgroundColor = this.DisabledBackgroundColor;
            this.CustomLabel.TextColor = this.DisabledTextColor;
            this.CustomFrame.Stroke = this.DisabledBorderColor;
            this.CustomFrame.Opacity = 0.5;
        }

        /// <summary>
        /// Pressed and hover styles leave opacity as it is, so they keep whatever value the last
        /// normal or disabled style set.
        /// </summary>
        private void ApplyPressedStyle()
        {
            this.CustomFrame.BackgroundColor = this.PressedBackgroundColor;
            this.CustomLabel.TextColor = this.PressedTextColor;
            this.CustomFrame.Stroke = this.PressedBorderColor;
        }

        private void ApplyMouseOverStyle()
        {
            this.CustomFrame.BackgroundColor = this.HoverBackgroundColor;
            this.CustomLabel.TextColor = this.HoverTextColor;
            this.CustomFrame.Stroke = this.HoverBorderColor;
        }

        /// <summary>
        /// Only Entered and Exited are handled. A disabled label keeps its look, but IsMouseOver is
        /// still tracked, so the pointer state stays correct once it is enabled again.
        /// </summary>
        public void OnTouch(PointerEventArgs e)
        {
            switch (e.Action) 
            {
                case PointerActions.Exited:
                    if (this.IsEnabled)
                        this.ApplyNormalStyle();
                    this.IsMouseOver = false;
                    break;

                case PointerActions.Entered:
                    if (this.IsEnabled)
                        this.ApplyMouseOverStyle();
                    this.IsMouseOver = true;
                    break;

                default:
                    break;
            }
        }
    }
}
