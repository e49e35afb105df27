/*
 * Builds a modal overlay for picking the values of a list-box form field. It shows a dimmed
 * backdrop and a centered rounded card that holds a scrollable item list plus Cancel and OK
 * buttons. The constructor copies the field's items into FormListItem rows, checks those already
 * in SelectedItems, and draws each row as a check box (multi-select) or a radio button
 * (single-select) bound two-way to IsChecked. Taps and toggles only change IsChecked; for
 * single-select an item change handler unchecks the other rows and records the current one. OK
 * writes the checked titles back to the field and raises CloseRequested, while Cancel raises
 * CloseRequested without touching the field. Themed colors and sizes live in bindable properties
 * tied to theme resources, and ApplyDialogStyles or ApplyLiquidGlassStyle pushes them onto the
 * border and buttons.
 */
using Syncfusion.Maui.ListView;
using System.ComponentModel;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Themes;
using Microsoft.Maui.Controls.Shapes;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// The dialog is a Grid with two children in one cell: a half-transparent black backdrop and,
    /// drawn above it because it is added later, the bordered card. IThemeElement lets the theme
    /// system call OnControlThemeChanged to re-link the bindable properties to resource keys.
    /// </summary>
    internal class ListBoxFormFieldListDialog : Grid, IThemeElement
    {
        /// <summary>
        /// Built in CreateOptions and bound to the OK button. Its can-execute delegate returns
        /// true, so the button is never disabled by the command. It is null until the constructor
        /// has run CreateOptions.
        /// </summary>
        internal Command? OKCommand;

        /// <summary>
        /// The field whose Items fill the list and whose SelectedItems is replaced when OK is
        /// pressed. IsMultiSelect on it decides the row control, the tap behavior and how OK
        /// collects the result.
        /// </summary>
        private readonly ListBoxFormField? listBoxField;

        /// <summary>
        /// Its ItemsSource is listSource, and for single-select its CurrentItem is the value
        /// ExecuteOkCommand reads.
        /// </summary>
        private readonly SfListView? listView;

        /// <summary>
        /// Holds one FormListItem per entry of listBoxField.Items, in the same order, so row i
        /// stands for Items[i]. In multi-select mode it is the only record of which rows are
        /// checked.
        /// </summary>
        private readonly List<FormListItem>? listSource;

        /// <summary>
        /// The rounded card around the dialog grid; both style methods replace its background and
        /// stroke shape.
        /// </summary>
        private readonly Border? dialogBorder;

        /// <summary>
        /// A two-row grid with the list in a star row and the button stack in a fixed 40-unit row.
        /// Its height is set explicitly in the constructor rather than measured.
        /// </summary>
        private readonly CustomGrid? dialog;

        /// <summary>
        /// Assigned in CreateOptions, not in a field initializer, so it is null until the
        /// constructor has called CreateOptions; both style methods skip it while it is null.
        /// </summary>
        private MaterialButton? okButton;

        /// <summary>
        /// Assigned together with okButton in CreateOptions; its Released event closes the dialog
        /// without applying the selection.
        /// </summary>
        private MaterialButton? cancelButton;

        private readonly HorizontalStackLayout? buttonStack;

        /// <summary>
        /// Prefix for the buttons' AutomationId values, which come out as
        /// "ListBoxDialogCancelButton" and "ListBoxDialogOkButton".
        /// </summary>
        private readonly string name;

        /// <summary>
        /// The largest height the list area may take. It is computed from the viewer and toolbar
        /// heights in the constructor and only read there.
        /// </summary>
        private readonly double maximumDialogHeight;

        /// <summary>
        /// Height request of each row's horizontal stack in the item template; the list's row slot,
        /// ItemSize, is set separately to 40.
        /// </summary>
        private const int listItemHeight = 20;

        /// <summary>
        /// Inner padding of the dialog grid on every side; the height math subtracts and adds it
        /// twice, once for top and once for bottom.
        /// </summary>
        private const int paddingValue = 24;

        /// <summary>
        /// Raised by Close from both the OK and Cancel paths. The dialog never removes itself, so
        /// whoever handles this event must take it off screen.
        /// </summary>
        internal event EventHandler<EventArgs>? CloseRequested;

        #region Properties

        /// <summary>
        /// Each wrapper below reads or writes its matching bindable property, so values set by a
        /// theme resource and values set directly share one store. The button and border values are
        /// copied onto the controls only when ApplyDialogStyles runs, so a later change does not
        /// reach the controls until that method runs again.
        /// </summary>
        internal Color ListBoxDialogContainerBackgroundColor
        {
            get { return (Color)GetValue(ListBoxDialogContainerBackgroundColorProperty); }
            set { SetValue(ListBoxDialogContainerBackgroundColorProperty, value); }
        }

        internal double ListBoxDialogContainerCornerRadius
        {
            get { return (double)GetValue(ListBoxDialogContainerCornerRadiusProperty); }
            set { SetValue(ListBoxDialogContainerCornerRadiusProperty, value); }
        }

        internal Color ListBoxDialogListNormalTextColor
        {
            get { return (Color)GetValue(ListBoxDialogListNormalTextColorProperty); }
            set { SetValue(ListBoxDialogListNormalTextColorProperty, value); }
        }

        internal Color ListBoxDialogListSelectedTextColor
        {
            get { return (Color)GetValue(ListBoxDialogListSelectedTextColorProperty); }
            set { SetValue(ListBoxDialogListSelectedTextColorProperty, value); }
        }

        internal Color ListBoxDialogListNormalCheckBoxColor
        {
            get { return (Color)GetValue(ListBoxDialogListNormalCheckBoxColorProperty); }
            set { SetValue(ListBoxDialogListNormalCheckBoxColorProperty, value); }
        }

        internal Color ListBoxDialogListSelectedCheckBoxColor
        {
            get { return (Color)GetValue(ListBoxDialogListSelectedCheckBoxColorProperty); }
            set { SetValue(ListBoxDialogListSelectedCheckBoxColorProperty, value); }
        }

        internal Color OkButtonTextColor
        {
            get { return (Color)GetValue(OkButtonTextColorProperty); }
            set { SetValue(OkButtonTextColorProperty, value); }
        }

        internal Color OkButtonHoverTextColor
        {
            get { return (Color)GetValue(OkButtonHoverTextColorProperty); }
            set { SetValue(OkButtonHoverTextColorProperty, value); }
        }

        internal Color OkButtonPressedTextColor
        {
            get { return (Color)GetValue(OkButtonPressedTextColorProperty); }
            set { SetValue(OkButtonPressedTextColorProperty, value); }
        }

        internal Color OkButtonDisabledTextColor
        {
            get { return (Color)GetValue(OkButtonDisabledTextColorProperty); }
            set { SetValue(OkButtonDisabledTextColorProperty, value); }
        }

        internal Color OkButtonBorderColor
        {
            get { return (Color)GetValue(OkButtonBorderColorProperty); }
            set { SetValue(OkButtonBorderColorProperty, value); }
        }

        internal Color OkButtonHoverBorderColor
        {
            get { return (Color)GetValue(OkButtonHoverBorderColorProperty); }
            set { SetValue(OkButtonHoverBorderColorProperty, value); }
        }

        internal Color OkButtonPressedBorderColor
        {
            get { return (Color)GetValue(OkButtonPressedBorderColorProperty); }
            set { SetValue(OkButtonPressedBorderColorProperty, value); }
        }

        internal Color OkButtonDisabledBorderColor
        {
            get { return (Color)GetValue(OkButtonDisabledBorderColorProperty); }
            set { SetValue(OkButtonDisabledBorderColorProperty, value); }
        }

        internal double OkButtonBorderThickness
        {
            get { return (double)GetValue(OkButtonBorderThicknessProperty); }
            set { SetValue(OkButtonBorderThicknessProperty, value); }
        }

        internal double OkButtonHoverBorderThickness
        {
            get { return (double)GetValue(OkButtonHoverBorderThicknessProperty); }
            set { SetValue(OkButtonHoverBorderThicknessProperty, value); }
        }

        internal double OkButtonPressedBorderThickness
        {
            get { return (double)GetValue(OkButtonPressedBorderThicknessProperty); }
            set { SetValue(OkButtonPressedBorderThicknessProperty, value); }
        }

        internal double OkButtonDisabledBorderThickness
        {
            get { return (double)GetValue(OkButtonDisabledBorderThicknessProperty); }
            set { SetValue(OkButtonDisabledBorderThicknessProperty, value); }
        }

        internal Color OkButtonBackgroundColor
        {
            get { return (Color)GetValue(OkButtonBackgroundColorProperty); }
            set { SetValue(OkButtonBackgroundColorProperty, value); }
        }

        internal Color OkButtonHoverBackgroundColor
        {
            get { return (Color)GetValue(OkButtonHoverBackgroundColorProperty); }
            set { SetValue(OkButtonHoverBackgroundColorProperty, value); }
        }

        internal Color OkButtonPressedBackgroundColor
        {
            get { return (Color)GetValue(OkButtonPressedBackgroundColorProperty); }
            set { SetValue(OkButtonPressedBackgroundColorProperty, value); }
        }

        internal Color OkButtonDisabledBackgroundColor
        {
            get { return (Color)GetValue(OkButtonDisabledBackgroundColorProperty); }
            set { SetValue(OkButtonDisabledBackgroundColorProperty, value); }
        }

        internal double OkButtonFontSize
        {
            get { return (double)GetValue(OkButtonFontSizeProperty); }
            set { SetValue(OkButtonFontSizeProperty, value); }
        }

        internal double OkButtonCornerRadius
        {
            get { return (double)GetValue(OkButtonCornerRadiusProperty); }
            set { SetValue(OkButtonCornerRadiusProperty, value); }
        }

        internal Color CancelButtonTextColor
        {
            get { return (Color)GetValue(CancelButtonTextColorProperty); }
            set { SetValue(CancelButtonTextColorProperty, value); }
        }

        internal Color CancelButtonHoverTextColor
        {
            get { return (Color)GetValue(CancelButtonHoverTextColorProperty); }
            set { SetValue(CancelButtonHoverTextColorProperty, value); }
        }

        internal Color CancelButtonPressedTextColor
        {
            get { return (Color)GetValue(CancelButtonPressedTextColorProperty); }
            set { SetValue(CancelButtonPressedTextColorProperty, value); }
        }

        internal Color CancelButtonDisabledTextColor
        {
            get { return (Color)GetValue(CancelButtonDisabledTextColorProperty); }
            set { SetValue(CancelButtonDisabledTextColorProperty, value); }
        }

        internal Color CancelButtonBorderColor
        {
            get { return (Color)GetValue(CancelButtonBorderColorProperty); }
            set { SetValue(CancelButtonBorderColorProperty, value); }
        }

        internal Color CancelButtonHoverBorderColor
        {
            get { return (Color)GetValue(CancelButtonHoverBorderColorProperty); }
            set { SetValue(CancelButtonHoverBorderColorProperty, value); }
        }

        internal Color CancelButtonPressedBorderColor
        {
            get { return (Color)GetValue(CancelButtonPressedBorderColorProperty); }
            set { SetValue(CancelButtonPressedBorderColorProperty, value); }
        }

        internal Color CancelButtonDisabledBorderColor
        {
            get { return (Color)GetValue(CancelButtonDisabledBorderColorProperty); }
            set { SetValue(CancelButtonDisabledBorderColorProperty, value); }
        }

        internal double CancelButtonBorderThickness
        {
            get { return (double)GetValue(CancelButtonBorderThicknessProperty); }
            set { SetValue(CancelButtonBorderThicknessProperty, value); }
        }

        internal double CancelButtonHoverBorderThickness
        {
            get { return (double)GetValue(CancelButtonHoverBorderThicknessProperty); }
            set { SetValue(CancelButtonHoverBorderThicknessProperty, value); }
        }

        internal double CancelButtonPressedBorderThickness
        {
            get { return (double)GetValue(CancelButtonPressedBorderThicknessProperty); }
            set { SetValue(CancelButtonPressedBorderThicknessProperty, value); }
        }

        internal double CancelButtonDisabledBorderThickness
        {
            get { return (double)GetValue(CancelButtonDisabledBorderThicknessProperty); }
            set { SetValue(CancelButtonDisabledBorderThicknessProperty, value); }
        }

        internal Color CancelButtonBackgroundColor
        {
            get { return (Color)GetValue(CancelButtonBackgroundColorProperty); }
            set { SetValue(CancelButtonBackgroundColorProperty, value); }
        }

        internal Color CancelButtonHoverBackgroundColor
        {
            get { return (Color)GetValue(CancelButtonHoverBackgroundColorProperty); }
            set { SetValue(CancelButtonHoverBackgroundColorProperty, value); }
        }

        internal Color CancelButtonPressedBackgroundColor
        {
            get { return (Color)GetValue(CancelButtonPressedBackgroundColorProperty); }
            set { SetValue(CancelButtonPressedBackgroundColorProperty, value); }
        }

        internal Color CancelButtonDisabledBackgroundColor
        {
            get { return (Color)GetValue(CancelButtonDisabledBackgroundColorProperty); }
            set { SetValue(CancelButtonDisabledBackgroundColorProperty, value); }
        }

        internal double CancelButtonFontSize
        {
            get { return (double)GetValue(CancelButtonFontSizeProperty); }
            set { SetValue(CancelButtonFontSizeProperty, value); }
        }

        internal double CancelButtonCornerRadius
        {
            get { return (double)GetValue(CancelButtonCornerRadiusProperty); }
            set { SetValue(CancelButtonCornerRadiusProperty, value); }
        }
        #endregion

        #region BindableProperties
        /// <summary>
        /// Defaults given here apply until OnControlThemeChanged links the property to a theme
        /// resource with SetDynamicResource.
        /// </summary>
        private static readonly BindableProperty ListBoxDialogContainerBackgroundColorProperty =
            BindableProperty.Create(nameof(ListBoxDialogContainerBackgroundColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Color.FromArgb("#F3EDF7"), BindingMode.OneWay);

        private static readonly BindableProperty ListBoxDialogContainerCornerRadiusProperty =
            BindableProperty.Create(nameof(ListBoxDialogContainerCornerRadius), typeof(double), typeof(ListBoxFormFieldListDialog), defaultValue: 24.0, defaultBindingMode: BindingMode.OneWay);

        private static readonly BindableProperty ListBoxDialogListNormalTextColorProperty =
            BindableProperty.Create(nameof(ListBoxDialogListNormalTextColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Colors.Black, BindingMode.OneWay);

        private static readonly BindableProperty ListBoxDialogListSelectedTextColorProperty =
            BindableProperty.Create(nameof(ListBoxDialogListSelectedTextColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Colors.Black, BindingMode.OneWay);

        private static readonly BindableProperty ListBoxDialogListNormalCheckBoxColorProperty =
            BindableProperty.Create(nameof(ListBoxDialogListNormalCheckBoxColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Colors.Black, BindingMode.OneWay);

        private static readonly BindableProperty ListBoxDialogListSelectedCheckBoxColorProperty =
            BindableProperty.Create(nameof(ListBoxDialogListSelectedCheckBoxColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Colors.Black, BindingMode.OneWay);

        private static readonly BindableProperty OkButtonTextColorProperty =
            BindableProperty.Create(nameof(OkButtonTextColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Color.FromRgb(103, 80, 164), BindingMode.OneWay);

        private static readonly BindableProperty OkButtonHoverTextColorProperty =
            BindableProperty.Create(nameof(OkButtonHoverTextColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Color.FromRgb(103, 80, 164), BindingMode.OneWay);

        private static readonly BindableProperty OkButtonPressedTextColorProperty =
            BindableProperty.Create(nameof(OkButtonPressedTextColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Color.FromRgb(103, 80, 164), BindingMode.OneWay);

        private static readonly BindableProperty OkButtonDisabledTextColorProperty =
            BindableProperty.Create(nameof(OkButtonDisabledTextColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Color.FromRgba(28, 27, 31, 97), BindingMode.OneWay);

        private static readonly BindableProperty OkButtonBorderColorProperty =
            BindableProperty.Create(nameof(OkButtonBorderColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Colors.Transparent, BindingMode.OneWay);

        private static readonly BindableProperty OkButtonHoverBorderColorProperty =
            BindableProperty.Create(nameof(OkButtonHoverBorderColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Colors.Transparent, BindingMode.OneWay);

        private static readonly BindableProperty OkButtonPressedBorderColorProperty =
            BindableProperty.Create(nameof(OkButtonPressedBorderColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Colors.Transparent, BindingMode.OneWay);

        private static readonly BindableProperty OkButtonDisabledBorderColorProperty =
            BindableProperty.Create(nameof(OkButtonDisabledBorderColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Colors.Transparent, BindingMode.OneWay);

        private static readonly BindableProperty OkButtonBorderThicknessProperty =
            BindableProperty.Create(nameof(OkButtonBorderThickness), typeof(double), typeof(ListBoxFormFieldListDialog), defaultValue: 0.0, defaultBindingMode: BindingMode.OneWay);

        private static readonly BindableProperty OkButtonHoverBorderThicknessProperty =
            BindableProperty.Create(nameof(OkButtonHoverBorderThickness), typeof(double), typeof(ListBoxFormFieldListDialog), defaultValue: 0.0, defaultBindingMode: BindingMode.OneWay);

        private static readonly BindableProperty OkButtonPressedBorderThicknessProperty =
            BindableProperty.Create(nameof(OkButtonPressedBorderThickness), typeof(double), typeof(ListBoxFormFieldListDialog), defaultValue: 0.0, defaultBindingMode: BindingMode.OneWay);

        private static readonly BindableProperty OkButtonDisabledBorderThicknessProperty =
            BindableProperty.Create(nameof(OkButtonDisabledBorderThickness), typeof(double), typeof(ListBoxFormFieldListDialog), defaultValue: 0.0, defaultBindingMode: BindingMode.OneWay);
             
        private static readonly BindableProperty OkButtonBackgroundColorProperty =
            BindableProperty.Create(nameof(OkButtonBackgroundColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Colors.Transparent, BindingMode.OneWay);

        private static readonly BindableProperty OkButtonHoverBackgroundColorProperty =
            BindableProperty.Create(nameof(OkButtonHoverBackgroundColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Color.FromRgba(103, 80, 164, 20), BindingMode.OneWay);

        private static readonly BindableProperty OkButtonPressedBackgroundColorProperty =
            BindableProperty.Create(nameof(OkButtonPressedBackgroundColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Color.FromRgba(103, 80, 164, 31), BindingMode.OneWay);

        private static readonly BindableProperty OkButtonDisabledBackgroundColorProperty =
            BindableProperty.Create(nameof(OkButtonDisabledBackgroundColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Colors.Transparent, BindingMode.OneWay);

        private static readonly BindableProperty OkButtonFontSizeProperty =
            BindableProperty.Create(nameof(OkButtonFontSize), typeof(double), typeof(ListBoxFormFieldListDialog), defaultValue: 14.0, defaultBindingMode: BindingMode.OneWay);

        private static readonly BindableProperty OkButtonCornerRadiusProperty =
            BindableProperty.Create(nameof(OkButtonCornerRadius), typeof(double), typeof(ListBoxFormFieldListDialog), defaultValue: 20.0, defaultBindingMode: BindingMode.OneWay);

        private static readonly BindableProperty CancelButtonTextColorProperty =
            BindableProperty.Create(nameof(CancelButtonTextColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Color.FromRgb(103, 80, 164), BindingMode.OneWay);

        private static readonly BindableProperty CancelButtonHoverTextColorProperty =
            BindableProperty.Create(nameof(CancelButtonHoverTextColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Color.FromRgb(103, 80, 164), BindingMode.OneWay);

        private static readonly BindableProperty CancelButtonPressedTextColorProperty =
            BindableProperty.Create(nameof(CancelButtonPressedTextColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Color.FromRgb(103, 80, 164), BindingMode.OneWay);

        private static readonly BindableProperty CancelButtonDisabledTextColorProperty =
            BindableProperty.Create(nameof(CancelButtonDisabledTextColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Color.FromRgba(28, 27, 31, 97), BindingMode.OneWay);

        private static readonly BindableProperty CancelButtonBorderColorProperty =
            BindableProperty.Create(nameof(CancelButtonBorderColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Colors.Transparent, BindingMode.OneWay);

        private static readonly BindableProperty CancelButtonHoverBorderColorProperty =
            BindableProperty.Create("CancelButtonHoverBorder", typeof(Color), typeof(ListBoxFormFieldListDialog), Colors.Transparent, BindingMode.OneWay);

        private static readonly BindableProperty CancelButtonPressedBorderColorProperty =
            BindableProperty.Create(nameof(CancelButtonPressedBorderColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Colors.Transparent, BindingMode.OneWay);

        private static readonly BindableProperty CancelButtonDisabledBorderColorProperty =
            BindableProperty.Create(nameof(CancelButtonDisabledBorderColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Colors.Transparent, BindingMode.OneWay);

        private static readonly BindableProperty CancelButtonBorderThicknessProperty =
            BindableProperty.Create(nameof(CancelButtonBorderThickness), typeof(double), typeof(ListBoxFormFieldListDialog), defaultValue: 0.0, defaultBindingMode: BindingMode.OneWay);

        private static readonly BindableProperty CancelButtonHoverBorderThicknessProperty =
            BindableProperty.Create(nameof(CancelButtonHoverBorderThickness), typeof(double), typeof(ListBoxFormFieldListDialog), defaultValue: 0.0, defaultBindingMode: BindingMode.OneWay);

        private static readonly BindableProperty CancelButtonPressedBorderThicknessProperty =
            BindableProperty.Create(nameof(CancelButtonPressedBorderThickness), typeof(double), typeof(ListBoxFormFieldListDialog), defaultValue: 0.0, defaultBindingMode: BindingMode.OneWay);

        private static readonly BindableProperty CancelButtonDisabledBorderThicknessProperty =
            BindableProperty.Create(nameof(CancelButtonDisabledBorderThickness), typeof(double), typeof(ListBoxFormFieldListDialog), defaultValue: 0.0, defaultBindingMode: BindingMode.OneWay);

        private static readonly BindableProperty CancelButtonBackgroundColorProperty =
            BindableProperty.Create(nameof(CancelButtonBackgroundColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Colors.Transparent, BindingMode.OneWay);

        private static readonly BindableProperty CancelButtonHoverBackgroundColorProperty =
            BindableProperty.Create(nameof(CancelButtonHoverBackgroundColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Color.FromRgba(103, 80, 164, 20), BindingMode.OneWay);

        private static readonly BindableProperty CancelButtonPressedBackgroundColorProperty =
            BindableProperty.Create(nameof(CancelButtonPressedBackgroundColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Color.FromRgba(103, 80, 164, 31), BindingMode.OneWay);

        private static readonly BindableProperty CancelButtonDisabledBackgroundColorProperty =
            BindableProperty.Create(nameof(CancelButtonDisabledBackgroundColor), typeof(Color), typeof(ListBoxFormFieldListDialog), Colors.Transparent, BindingMode.OneWay);

        private static readonly BindableProperty CancelButtonFontSizeProperty =
            BindableProperty.Create(nameof(CancelButtonFontSize), typeof(double), typeof(ListBoxFormFieldListDialog), defaultValue: 14.0, defaultBindingMode: BindingMode.OneWay);

        private static readonly BindableProperty CancelButtonCornerRadiusProperty =
            BindableProperty.Create(nameof(CancelButtonCornerRadius), typeof(double), typeof(ListBoxFormFieldListDialog), defaultValue: 20.0, defaultBindingMode: BindingMode.OneWay);
        #endregion

        /// <summary>
        /// The order of steps matters: theme resources are initialized before any themed property
        /// is read, the buttons exist before ApplyDialogStyles styles them, and the list height is
        /// fixed before the dialog height is derived from it. The viewer and toolbar heights only
        /// cap the list height; they do not position the card, which is centered by layout options.
        /// </summary>
        internal ListBoxFormFieldListDialog(ListBoxFormField listBoxField, double viewerHeight, double topToolbarHeight, double bottomToolbarHeight)
        {
            // Set before CreateOptions runs, because the button AutomationIds are built from it.
            name = "ListBoxDialog";
            // Runs before the border and the item template read
            // ListBoxDialogContainerCornerRadius, ListBoxDialogContainerBackgroundColor and the
            // list colors, since those values are copied once at creation time.
            ApplyDynamicStyles();
            this.listBoxField = listBoxField;
            // Full-size dimming layer behind the card. As the first child of the root grid it sits
            // underneath everything added later.
            var backButton = new Grid
            {
                BackgroundColor = Colors.Black,
                Opacity = 0.5
            };
            Children.Add(backButton);

            // Centered so the card keeps its own size instead of stretching over the backdrop; the
            // corner radius and background are applied again by ApplyDialogStyles below.
            dialogBorder = new Border
            {
                StrokeShape = new RoundRectangle
                {
                    CornerRadius = new CornerRadius(ListBoxDialogContainerCornerRadius)
                },
                BackgroundColor = ListBoxDialogContainerBackgroundColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            // Fixed width of 300 with the shared padding; its height is filled in after the list
            // height is known.
            dialog = new CustomGrid
            {
                Padding = paddingValue,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 300d,
            };

            // Wraps the list view so that the computed height can be set on the wrapper while the
            // list fills it and scrolls inside.
            var listViewGrid = new Grid();
            // A transparent selection background keeps tapped rows from being highlighted; checked
            // state is shown only by the check box or radio button.
            listView = new SfListView
            {
                SelectionBackground = Colors.Transparent,
            };

            // Tapping anywhere on a row changes IsChecked on its item, so the row reacts even when
            // the tap misses the small check control.
            listView.ItemTapped += ListView_ItemTapped;

            // Built here rather than inline so the same instances back the list view, the
            // single-select handler and the OK command.
            listSource = [];
            // If listBoxField.Items is empty, the loop adds nothing and the list ends up with zero
            // height.
            for (var i = 0; i < listBoxField.Items.Count(); i++)
            {
                var item = listBoxField.Items[i];
                var isSelected = false;
                // A null SelectedItems leaves every row unchecked. Matching is by string value, so
                // if Items holds the same text twice and it is selected, both rows start checked.
                if (listBoxField.SelectedItems != null)
                {
                    isSelected = listBoxField.SelectedItems.Contains(item);
                }

                // The initial checked state goes into the item before the handler is attached, so
                // building the list does not trigger the single-select unchecking logic.
                var listItem = new FormListItem(item, isSelected);
                // Each item reports its own changes to FormListItem_PropertyChanged, which keeps
                // single-select lists to one checked row.
                listItem.PropertyChanged += FormListItem_PropertyChanged;
                listSource.Add(listItem);
            }

            listView.ItemsSource = listSource;

            // This row size is also the per-item height in the list height calculation below;
            // changing one without the other would make the list area too short or too tall.
            listView.ItemSize = 40d;

            // The template builds one row: a check control followed by a title label. The check
            // control depends on IsMultiSelect when the template runs, so one dialog instance
            // never mixes check boxes and radio buttons.
            listView.ItemTemplate = new DataTemplate(() =>
            {
                HorizontalStackLayout itemsStack = new()
                {
                    HeightRequest = listItemHeight,
                };

                Label label = new()
                {
                    LineBreakMode = LineBreakMode.NoWrap,
                    VerticalTextAlignment = TextAlignment.Center,
                };

                // Multi-select rows use a check box so several rows can stay checked at once;
                // single-select rows use a radio button.
                if (listBoxField.IsMultiSelect)
                {
                    CheckBox checkBox = new()
                    {
                        BackgroundColor = Colors.Transparent,
                    };

                    // The two-way binding lets a click on the check box update
                    // FormListItem.IsChecked, and lets changes to IsChecked made by taps show on
                    // the box.
                    checkBox.SetBinding(CheckBox.IsCheckedProperty, BindingHelper.CreateBinding<FormListItem, bool>("IsChecked",
                        static (FormListItem viewModel) => viewModel.IsChecked,
                        static (FormListItem viewModel, bool value) => viewModel.IsChecked = value, BindingMode.TwoWay));

                    // The binding-context handler sets the accessible name to the item title; the
                    // property handler recolors the box whenever IsChecked changes.
                    checkBox.BindingContextChanged += CheckBox_BindingContextChanged;
                    checkBox.PropertyChanged += CheckBox_PropertyChanged;

                    // This picks only the starting colors from IsChecked at the moment the view is
                    // created; later changes are handled by CheckBox_PropertyChanged.
                    if (checkBox.IsChecked)
                    {
                        checkBox.Color = GetCheckBoxSelectedColor();
                        label.TextColor = ListBoxDialogListSelectedTextColor;
                    }
                    else
                    {
                        checkBox.Color = ListBoxDialogListNormalCheckBoxColor;
                        label.TextColor = ListBoxDialogListNormalTextColor;
                    }

                    itemsStack.Children.Add(checkBox);
                }
                else
                {
                    // Centered vertically so it lines up with the label inside the 20-unit-high
                    // row stack.
                    RadioButton radioButton = new()
                    {
                        BackgroundColor = Colors.Transparent,
                        VerticalOptions = LayoutOptions.Center,
                    };

                    // The accessible name is set whenever the row is bound to an item, so it
                    // follows the item's title.
                    radioButton.BindingContextChanged += RadioButton_BindingContextChanged;

                    // Two-way, like the check box binding: a radio click sets IsChecked on the
                    // item, which then unchecks the other items through
                    // FormListItem_PropertyChanged.
                    radioButton.SetBinding(RadioButton.IsCheckedProperty, BindingHelper.CreateBinding<FormListItem, bool>("IsChecked",
                        static (FormListItem viewModel) => viewModel.IsChecked,
                        static (FormListItem viewModel, bool value) => viewModel.IsChecked = value,
                        BindingMode.TwoWay));

                    // When IsChecked changes later, RadioButton_PropertyChanged updates the label
                    // color in this row.
                    radioButton.PropertyChanged += RadioButton_PropertyChanged;

                    if (radioButton.IsChecked)
                    {
                        label.TextColor = ListBoxDialogListSelectedTextColor;
                    }
                    else
                    {
                        label.TextColor = ListBoxDialogListNormalTextColor;
                    }

                    itemsStack.Children.Add(radioButton);
                }

                // One-way binding of the row text to the item title, the same string that OK
                // writes back into SelectedItems.
                label.SetBinding(Label.TextProperty, BindingHelper.CreateBinding<FormListItem, string>(nameof(FormListItem.Title),
                    static (FormListItem viewModel) => viewModel.Title));

                // Added after the check control so the control sits on the left; the property
                // handlers find the label by scanning this stack's children.
                itemsStack.Children.Add(label);

                return itemsStack;
            });

            // Its 40-unit height matches the fixed second row of the dialog grid and is part of
            // the dialog height calculation.
            buttonStack = new HorizontalStackLayout
            {
                HeightRequest = 40d,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
            };

            // CreateOptions returns Cancel first, then OK, so Cancel appears to the left of OK in
            // the right-aligned stack.
            foreach (var button in CreateOptions())
            {
                button.HorizontalOptions = LayoutOptions.End;
                buttonStack.Children.Add(button);
            }

            // Puts the buttons in the fixed-height bottom row of the dialog grid.
            Grid.SetRow(buttonStack, 1);

            // Despite its name this is a height: the number of items times the 40-unit row size.
            // For example, 5 items give 5 × 40 = 200.
            var itemsCount = ((double)listBoxField.Items.Count()) * listView.ItemSize;

            // Space left for the list after both toolbars, the button row and the top and bottom
            // padding. Example: 800 − 56 − 56 − 40 − 48 = 600. A small viewer can make this zero
            // or negative, and that value is used as is.
            maximumDialogHeight = viewerHeight - topToolbarHeight - bottomToolbarHeight - buttonStack.HeightRequest - (2 * paddingValue);

            // A short list gets exactly its content height; a longer list is capped and scrolls.
            // With a 600 cap, 5 items give 200 and 20 items (800) are cut to 600.
            if (maximumDialogHeight > itemsCount)
            {
                listViewGrid.HeightRequest = itemsCount;
            }
            else
            {
                listViewGrid.HeightRequest = maximumDialogHeight;
            }

            // The list takes the star-sized top row, above the buttons.
            Grid.SetRow(listViewGrid, 0);

            // Row 0 takes the remaining space for the list; row 1 is fixed at 40 for the buttons.
            dialog.AddRowDefinition(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            dialog.AddRowDefinition(new RowDefinition { Height = 40 });
            dialog.Children.Add(buttonStack);
            listViewGrid.Children.Add(listView);
            dialog.Children.Add(listViewGrid);
            // The card height is list height plus button row plus top and bottom padding. In the
            // 5-item example that is 200 + 40 + 48 = 288; in the capped example it is 600 + 40 +
            // 48 = 688.
            dialog.HeightRequest = listViewGrid.HeightRequest + buttonStack.HeightRequest + (2 * paddingValue);

            dialogBorder.Content = dialog;

            // Must run after CreateOptions has assigned the buttons. Before that, the type checks
            // inside would see null and leave the buttons unstyled.
            ApplyDialogStyles();

            // Added last so the card is drawn above the backdrop.
            Children.Add(dialogBorder);
        }

        /// <summary>
        /// Replaces the themed button, border and spacing values with fixed glass-style constants.
        /// Calling ApplyDialogStyles afterwards puts the themed values back, so the method that
        /// runs last decides the look. The Cancel corner radius is a fixed 20, while OK keeps
        /// OkButtonCornerRadius.
        /// </summary>
        internal void ApplyLiquidGlassStyle()
        {
            // The type check covers both the null case and buttons that are not text buttons;
            // either way the block is skipped.
            if (cancelButton is MaterialTextButton cancelTextButton)
            {
                cancelTextButton.NormalTextColor = LiquidGlassConstants.PrimaryFlatButtonTextColor;
                cancelTextButton.HoverTextColor = LiquidGlassConstants.PrimaryFlatButtonTextColor;
                cancelTextButton.PressedTextColor = LiquidGlassConstants.PrimaryFlatButtonTextColor;
                cancelTextButton.DisabledTextColor = LiquidGlassConstants.PrimaryFlatButtonTextColor;

                cancelTextButton.NormalBackgroundColor = LiquidGlassConstants.PrimaryFlatButtonBackgroundColor;
                cancelTextButton.HoverBackgroundColor = LiquidGlassConstants.PrimaryFlatButtonHoverColor;
                cancelTextButton.PressedBackgroundColor = LiquidGlassConstants.PrimaryFlatButtonBackgroundColor;
                cancelTextButton.DisabledBackgroundColor = LiquidGlassConstants.PrimaryFlatButtonBackgroundColor;

                cancelTextButton.NormalBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                cancelTextButton.HoverBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                cancelTextButton.PressedBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                cancelTextButton.DisabledBorderColor = LiquidGlassConstants.ButtonStrokeColor;

                cancelTextButton.NormalBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                cancelTextButton.HoverBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                cancelTextButton.PressedBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                cancelTextButton.DisabledBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;

                cancelTextButton.NormalFontSize = LiquidGlassConstants.ButtonFontSize;
                cancelTextButton.NormalCornerRadius = 20;
                // Both buttons get the same width request, so they appear equally wide regardless
                // of their text.
                cancelTextButton.WidthRequest= 120.5;
            }

            if (okButton is MaterialTextButton okTextButton)
            {
                okTextButton.NormalTextColor = LiquidGlassConstants.PrimaryFlatButtonTextColor;
                okTextButton.HoverTextColor = LiquidGlassConstants.PrimaryFlatButtonTextColor;
                okTextButton.PressedTextColor = LiquidGlassConstants.PrimaryFlatButtonTextColor;
                okTextButton.DisabledTextColor = LiquidGlassConstants.PrimaryFlatButtonTextColor;

                okTextButton.NormalBackgroundColor = LiquidGlassConstants.PrimaryFlatButtonBackgroundColor;
                okTextButton.HoverBackgroundColor = LiquidGlassConstants.PrimaryFlatButtonHoverColor;
                okTextButton.PressedBackgroundColor = LiquidGlassConstants.PrimaryFlatButtonBackgroundColor;
                okTextButton.DisabledBackgroundColor = LiquidGlassConstants.PrimaryFlatButtonBackgroundColor;

                okTextButton.NormalBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                okTextButton.HoverBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                okTextButton.PressedBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                okTextButton.DisabledBorderColor = LiquidGlassConstants.ButtonStrokeColor;

                okTextButton.NormalBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                okTextButton.HoverBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                okTextButton.PressedBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                okTextButton.DisabledBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;

                okTextButton.NormalFontSize = LiquidGlassConstants.ButtonFontSize;
                okTextButton.WidthRequest = 120.5;
                okTextButton.NormalCornerRadius = OkButtonCornerRadius;
            }

            // A transparent background with a 34-unit corner radius replaces the themed container
            // color and radius.
            if (dialogBorder != null)
            {
                dialogBorder.BackgroundColor = Colors.Transparent;

                dialogBorder.StrokeShape = new RoundRectangle
                {
                    CornerRadius = 34
                };
            }

            // The wider gap here is undone by ApplyDialogStyles, which sets the spacing back to 8.
            if (buttonStack != null)
            {
                buttonStack.Spacing = 16;
                buttonStack.HorizontalOptions = LayoutOptions.End;
            }
        }

        /// <summary>
        /// Copies the current values of the bindable properties onto both buttons, the card border
        /// and the button stack. The copies are one-time, so after a theme change this has to be
        /// called again for the controls to pick up the new values. It also undoes
        /// ApplyLiquidGlassStyle.
        /// </summary>
        internal void ApplyDialogStyles()
        {
            if (cancelButton is MaterialTextButton cancelTextButton)
            {
                cancelTextButton.NormalTextColor = CancelButtonTextColor;
                cancelTextButton.HoverTextColor = CancelButtonHoverTextColor;
                cancelTextButton.PressedTextColor = CancelButtonPressedTextColor;
                cancelTextButton.DisabledTextColor = CancelButtonDisabledTextColor;

                cancelTextButton.NormalBackgroundColor = CancelButtonBackgroundColor;
                cancelTextButton.HoverBackgroundColor = CancelButtonHoverBackgroundColor;
                cancelTextButton.PressedBackgroundColor = CancelButtonPressedBackgroundColor;
                cancelTextButton.DisabledBackgroundColor = CancelButtonDisabledBackgroundColor;

                cancelTextButton.NormalBorderColor = CancelButtonBorderColor;
                cancelTextButton.HoverBorderColor = CancelButtonHoverBorderColor;
                cancelTextButton.PressedBorderColor = CancelButtonPressedBorderColor;
                cancelTextButton.DisabledBorderColor = CancelButtonDisabledBorderColor;

                cancelTextButton.NormalBorderThickness = CancelButtonBorderThickness;
                cancelTextButton.HoverBorderThickness = CancelButtonHoverBorderThickness;
                cancelTextButton.PressedBorderThickness = CancelButtonPressedBorderThickness;
                cancelTextButton.DisabledBorderThickness = CancelButtonDisabledBorderThickness;

                cancelTextButton.NormalFontSize = CancelButtonFontSize;
                cancelTextButton.NormalCornerRadius = CancelButtonCornerRadius;
            }

            // The OK button gets the same set of states as Cancel: normal, hover, pressed and
            // disabled text, background, border color and border thickness, then font size and
            // corner radius.
            if (okButton is MaterialTextButton okTextButton)
            {
                okTextButton.NormalTextColor = OkButtonTextColor;
                okTextButton.HoverTextColor = OkButtonHoverTextColor;
                okTextButton.PressedTextColor = OkButtonPressedTextColor;
                okTextButton.DisabledTextColor = OkButtonDisabledTextColor;

                okTextButton.NormalBackgroundColor = OkButtonBackgroundColor;
                okTextButton.HoverBackgroundColor = OkButtonHoverBackgroundColor;
                okTextButton.PressedBackgroundColor = OkButtonPressedBackgroundColor;
                okTextButton.DisabledBackgroundColor = OkButtonDisabledBackgroundColor;

                okTextButton.NormalBorderColor = OkButtonBorderColor;
                okTextButton.HoverBorderColor = OkButtonHoverBorderColor;
                okTextButton.PressedBorderColor = OkButtonPressedBorderColor;
                okTextButton.DisabledBorderColor = OkButtonDisabledBorderColor;

                okTextButton.NormalBorderThickness = OkButtonBorderThickness;
                okTextButton.HoverBorderThickness = OkButtonHoverBorderThickness;
                okTextButton.PressedBorderThickness = OkButtonPressedBorderThickness;
                okTextButton.DisabledBorderThickness = OkButtonDisabledBorderThickness;

                okTextButton.NormalFontSize = OkButtonFontSize;
                okTextButton.NormalCornerRadius = OkButtonCornerRadius;
            }

            if (dialogBorder != null)
            {
                dialogBorder.BackgroundColor = ListBoxDialogContainerBackgroundColor;

                // A new RoundRectangle is assigned instead of changing the existing one, so the
                // current ListBoxDialogContainerCornerRadius takes effect.
                dialogBorder.StrokeShape = new RoundRectangle
                {
                    CornerRadius = ListBoxDialogContainerCornerRadius
                };
            }

            if (buttonStack != null)
            {
                buttonStack.Spacing = 8;
                buttonStack.HorizontalOptions = LayoutOptions.End;
            }
        }

        /// <summary>
        /// Single source for the checked check-box color, used both when a row is built and when
        /// its state changes.
        /// </summary>
        private Color GetCheckBoxSelectedColor()
        {
            return ListBoxDialogListSelectedCheckBoxColor;
        }

        /// <summary>
        /// Runs on every property change of each row's check box but acts only on IsChecked. It
        /// needs the check box to sit in its row stack, and it switches the box color between the
        /// selected and normal check-box colors.
        /// </summary>
        private void CheckBox_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == CheckBox.IsCheckedProperty.PropertyName)
            {
                if (sender is CheckBox checkBox && checkBox.Parent is HorizontalStackLayout horizontalStack)
                {
                    foreach (View view in horizontalStack.Children)
                    {
                        if (view is Label textLabel)
                        {
                            if (checkBox.IsChecked)
                            {
                                checkBox.Color = GetCheckBoxSelectedColor();
                            }
                            else
                            {
                                checkBox.Color = ListBoxDialogListNormalCheckBoxColor;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only to IsChecked changes on a radio button inside its row stack and recolors
        /// that row's label. When unchecked, the label returns to ListBoxDialogListNormalTextColor.
        /// </summary>
        private void RadioButton_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == RadioButton.IsCheckedProperty.PropertyName)
            {
                if (sender is RadioButton checkBox && checkBox.Parent is HorizontalStackLayout horizontalStack)
                {
                    foreach (View view in horizontalStack.Children)
                    {
                        if (view is Label textLabel)
                        {
                            if (checkBox.IsChecked)
                            {
                                textLabel.TextColor = GetCheckBoxSelectedColor();
                            }
                            else
                            {
                                textLabel.TextColor = ListBoxDialogListNormalTextColor;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rows can be re-bound to other items, so the accessible name is set again from the new
        /// item's title each time the binding context changes; a context that is not a FormListItem
        /// is ignored.
        /// </summary>
        private void RadioButton_BindingContextChanged(object? sender, EventArgs e)
        {
            if (sender is RadioButton checkBox && checkBox.BindingContext is FormListItem item)
            {
                SfPdfViewerExtensions.SetAccessibility(checkBox, item.Title, "", SemanticHeadingLevel.None);
            }
        }

        /// <summary>
        /// Same as the radio button case: the accessible name follows the bound item's title.
        /// </summary>
        private void CheckBox_BindingContextChanged(object? sender, EventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.BindingContext is FormListItem item)
            {
                SfPdfViewerExtensions.SetAccessibility(checkBox, item.Title, "", SemanticHeadingLevel.None);
            }
        }

        /// <summary>
        /// The cast relies on ItemsSource being listSource, so every data item is a FormListItem.
        /// Multi-select toggles the tapped row. Single-select only sets it, so tapping the row that
        /// is already checked changes nothing and there is no way to clear the choice.
        /// </summary>
        private void ListView_ItemTapped(object? sender, Syncfusion.Maui.ListView.ItemTappedEventArgs e)
        {
            var item = (FormListItem)e.DataItem;
            if (listBoxField != null && listBoxField.IsMultiSelect)
            {
                item.IsChecked = !item.IsChecked;
            }
            else
            {
                // Setting true on an unchecked item triggers FormListItem_PropertyChanged, which
                // unchecks the others and makes this item current.
                item.IsChecked = true;
            }
        }

        /// <summary>
        /// Acts only when the changed item is checked and the field is single-select; the property
        /// name is not checked. Every other item is unchecked, and the checked one becomes
        /// listView.CurrentItem, which OK reads. Unchecking the others raises this handler again
        /// for each one, but those calls stop at the IsChecked test, so there is no loop.
        /// </summary>
        private void FormListItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            var item = sender as FormListItem;
            if (item != null && item.IsChecked)
            {
                if (listBoxField != null && !listBoxField.IsMultiSelect)
                {
                    foreach (var listItem in listSource!)
                    {
                        if (listItem != item)
                        {
                            listItem.IsChecked = false;
                        }
                        else
                        {
                            listView!.CurrentItem = listItem;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates both buttons, stores them in the fields, and wires their actions: Cancel through
        /// its Released event and OK through OKCommand. It returns them in display order, Cancel
        /// first, then OK.
        /// </summary>
        private List<MaterialButton> CreateOptions()
        {
            cancelButton = CreateTextButton(SfPdfViewerResources.GetLocalizedString("Cancel"));
            cancelButton.Released += CancelButton_Clicked;
            cancelButton.AutomationId = name + "CancelButton";

            okButton = CreateTextButton(SfPdfViewerResources.GetLocalizedString("Ok"));
            // The command object is kept in OKCommand so it stays reachable from outside the
            // dialog as well as from the button.
            OKCommand = new(ExecuteOkCommand, () => { return true; });
            okButton.Command = OKCommand;
            okButton.AutomationId = name + "OkButton";

            List<MaterialButton> options = [cancelButton, okButton];
            return options;
        }

        /// <summary>
        /// Applies the selection, then closes. In multi-select mode SelectedItems becomes a new
        /// collection of every checked title in list order, which may be empty. In single-select
        /// mode it uses listView.CurrentItem and the field keeps its old selection if no item has
        /// become current. A null field just closes.
        /// </summary>
        private void ExecuteOkCommand()
        {
            if (listBoxField == null)
            {
                Close();
            }
            else
            {
                // Example: with items A, B, C and A and C checked, SelectedItems becomes [A, C].
                // The collection is replaced, not edited, so anything observing the old collection
                // does not see the change.
                if (listBoxField.IsMultiSelect)
                {
                    var selectedItems = new System.Collections.ObjectModel.ObservableCollection<string>();
                    foreach (var item in listSource!)
                    {
                        if (item.IsChecked)
                        {
                            selectedItems.Add(item.Title);
                        }
                    }
                    listBoxField.SelectedItems = selectedItems;
                }
                else
                {
                    // CurrentItem is set only by FormListItem_PropertyChanged when an item becomes
                    // checked, so a selection shown at open that was never changed may not be
                    // current.
                    if (listView!.CurrentItem is FormListItem selectedItem)
                    {
                        var selectedItems = new System.Collections.ObjectModel.ObservableCollection<string> { selectedItem.Title };
                        listBoxField.SelectedItems = selectedItems;
                    }
                }
                Close();
            }
        }

        /// <summary>
        /// The list state is dropped and the field's SelectedItems is left as it was; the button's
        /// style is reset before the close is requested.
        /// </summary>
        private void CancelButton_Clicked(object? sender, EventArgs e)
        {
            ResetButtonStyleOnClose(sender);
            Close();
        }

        /// <summary>
        /// Only a MaterialButton sender is passed to ResetStyleOnDisappearing; null and other
        /// sender types are ignored.
        /// </summary>
        protected void ResetButtonStyleOnClose(object? button)
        {
            if (button != null && button is MaterialButton materialButton)
                materialButton.ResetStyleOnDisappearing();
        }

        /// <summary>
        /// The only exit path. It raises CloseRequested, and does nothing visible if no handler is
        /// attached.
        /// </summary>
        private void Close()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The result is typed as MaterialButton but is always a MaterialTextButton, which is why
        /// both style methods test for MaterialTextButton before setting text-button properties.
        /// </summary>
        internal MaterialButton CreateTextButton(string text)
        {
            var textButton = new MaterialTextButton()
            {
                Text = text,
                FontSize = 14,
                FontFamily = "MauiMaterialAssets"
            };

            return textButton;
        }

        internal void SetLiquidGlassEffect(bool isEffectEnable)
        {
        }

        #region Themes
        /// <summary>
        /// Called first in the constructor so the theme resources are set up before themed values
        /// are read.
        /// </summary>
        private void ApplyDynamicStyles()
        {
            ThemeElement.InitializeThemeResources(this, "SfPdfViewerTheme");
        }

        /// <summary>
        /// Links each bindable property to a named theme resource with SetDynamicResource, so each
        /// one follows that resource from then on. The buttons and border see new values only after
        /// ApplyDialogStyles runs again.
        /// </summary>
        public void OnControlThemeChanged(string oldTheme, string newTheme)
        {
            SetDynamicResource(ListBoxDialogContainerBackgroundColorProperty, "SfPdfViewerNormalDialogBackgroundColor");
            SetDynamicResource(ListBoxDialogContainerCornerRadiusProperty, "SfPdfViewerNormalDialogCornerRadius");
            SetDynamicResource(ListBoxDialogListNormalTextColorProperty, "SfPdfViewerNormalDialogListTextColor");
            SetDynamicResource(ListBoxDialogListSelectedTextColorProperty, "SfPdfViewerSelectedDialogListTextColor");
            SetDynamicResource(ListBoxDialogListNormalCheckBoxColorProperty, "SfPdfViewerNormalDialogNormalListCheckBoxColor");
            SetDynamicResource(ListBoxDialogListSelectedCheckBoxColorProperty, "SfPdfViewerNormalDialogSelectedListCheckBoxColor");

            SetDynamicResource(OkButtonTextColorProperty, "SfPdfViewerNormalDialogOkButtonTextColor");
            SetDynamicResource(OkButtonHoverTextColorProperty, "SfPdfViewerHoverDialogOkButtonTextColor");
            SetDynamicResource(OkButtonPressedTextColorProperty, "SfPdfViewerPressedDialogOkButtonTextColor");
            SetDynamicResource(OkButtonDisabledTextColorProperty, "SfPdfViewerDisabledDialogOkButtonTextColor");

            SetDynamicResource(OkButtonBackgroundColorProperty, "SfPdfViewerNormalDialogOkButtonBackgroundColor");
            SetDynamicResource(OkButtonHoverBackgroundColorProperty, "SfPdfViewerHoverDialogOkButtonBackgroundColor");
            SetDynamicResource(OkButtonPressedBackgroundColorProperty, "SfPdfViewerPressedDialogOkButtonBackgroundColor");
            SetDynamicResource(OkButtonDisabledBackgroundColorProperty, "SfPdfViewerDisabledDialogOkButtonBackgroundColor");

            SetDynamicResource(OkButtonBorderColorProperty, "SfPdfViewerNormalDialogOkButtonBorderColor");
            SetDynamicResource(OkButtonHoverBorderColorProperty, "SfPdfViewerHoverDialogOkButtonBorderColor");
            SetDynamicResource(OkButtonPressedBorderColorProperty, "SfPdfViewerPressedDialogOkButtonBorderColor");
            SetDynamicResource(OkButtonDisabledBorderColorProperty, "SfPdfViewerDisabledDialogOkButtonBorderColor");

            SetDynamicResource(OkButtonBorderThicknessProperty, "SfPdfViewerNormalDialogOkButtonBorderThickness");
            SetDynamicResource(OkButtonHoverBorderThicknessProperty, "SfPdfViewerHoverDialogOkButtonBorderThickness");
            SetDynamicResource(OkButtonPressedBorderThicknessProperty, "SfPdfViewerPressedDialogOkButtonBorderThickness");
            SetDynamicResource(OkButtonDisabledBorderThicknessProperty, "SfPdfViewerDisabledDialogOkButtonBorderThickness");

            SetDynamicResource(OkButtonFontSizeProperty, "SfPdfViewerNormalDialogOkButtonFontSize");
            SetDynamicResource(OkButtonCornerRadiusProperty, "SfPdfViewerNormalDialogOkButtonCornerRadius");

            SetDynamicResource(CancelButtonTextColorProperty, "SfPdfViewerNormalDialogCancelButtonTextColor");
            SetDynamicResource(CancelButtonHoverTextColorProperty, "SfPdfViewerHoverDialogCancelButtonTextColor");
            SetDynamicResource(CancelButtonPressedTextColorProperty, "SfPdfViewerPressedDialogCancelButtonTextColor");
            SetDynamicResource(CancelButtonDisabledTextColorProperty, "SfPdfViewerDisabledDialogCancelButtonTextColor");

            SetDynamicResource(CancelButtonBackgroundColorProperty, "SfPdfViewerNormalDialogCancelButtonBackgroundColor");
            SetDynamicResource(CancelButtonHoverBackgroundColorProperty, "SfPdfViewerHoverDialogCancelButtonBackgroundColor");
            SetDynamicResource(CancelButtonPressedBackgroundColorProperty, "SfPdfViewerPressedDialogCancelButtonBackgroundColor");
            SetDynamicResource(CancelButtonDisabledBackgroundColorProperty, "SfPdfViewerDisabledDialogCancelButtonBackgroundColor");

            SetDynamicResource(CancelButtonBorderColorProperty, "SfPdfViewerNormalDialogCancelButtonBorderColor");
            SetDynamicResource(CancelButtonHoverBorderColorProperty, "SfPdfViewerHoverDialogCancelButtonBorderColor");
            SetDynamicResource(CancelButtonPressedBorderColorProperty, "SfPdfViewerPressedDialogCancelButtonBorderColor");
            SetDynamicResource(CancelButtonDisabledBorderColorProperty, "SfPdfViewerDisabledDialogCancelButtonBorderColor");

            SetDynamicResource(CancelButtonBorderThicknessProperty, "SfPdfViewerNormalDialogCancelButtonBorderThickness");
            SetDynamicResource(CancelButtonHoverBorderThicknessProperty, "SfPdfViewerHoverDialogCancelButtonBorderThickness");
            SetDynamicResource(CancelButtonPressedBorderThicknessProperty, "SfPdfViewerPressedDialogCancelButtonBorderThickness");
            SetDynamicResource(CancelButtonDisabledBorderThicknessProperty, "SfPdfViewerDisabledDialogCancelButtonBorderThickness");

            SetDynamicResource(CancelButtonFontSizeProperty, "SfPdfViewerNormalDialogCancelButtonFontSize");
            SetDynamicResource(CancelButtonCornerRadiusProperty, "SfPdfViewerNormalDialogCancelButtonCornerRadius");
        }

        public void OnCommonThemeChanged(string oldTheme, string newTheme)
        {
        }
        #endregion

    }
}
