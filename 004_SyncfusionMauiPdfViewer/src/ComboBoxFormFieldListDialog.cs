/*
 * Shows a combo box form field's options as a modal list, with one radio button per option, over a
 * half-transparent backdrop. The constructor copies the field's items into FormListItem rows,
 * sizes the list to fit the viewer, and subscribes to the field's PropertyChanged. Checking a row
 * unchecks the others and writes its title back to the field's SelectedItem. A tap on a row, a tap
 * on the backdrop, or a "SelectedItem" change reported by the field ends in Close. Close
 * unsubscribes from the field and raises CloseRequested, so the owner decides how the dialog is
 * removed.
 */
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Themes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ItemTappedEventArgs = Syncfusion.Maui.ListView.ItemTappedEventArgs;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Theme-driven modal list: the bindable properties below receive values from the PdfViewer
    /// theme resources, and the layout is built once in the constructor.
    /// </summary>
    internal class ComboBoxFormFieldListDialog : Grid, IThemeElement
    {
        /// <summary>
        /// Default container fill, used until a theme resource replaces it in
        /// OnControlThemeChanged.
        /// </summary>
        private static readonly BindableProperty ComboBoxDialogContainerBackgroundColorProperty =
            BindableProperty.Create(nameof(ComboBoxDialogContainerBackgroundColor), typeof(Color), typeof(ComboBoxFormFieldListDialog), Color.FromArgb("#F3EDF7"));

        /// <summary>
        /// Corner radius of the dialog border, 24 by default; ApplyDialogStyle reads it, while
        /// ApplyLiquidGlassStyle uses a fixed constant instead.
        /// </summary>
        private static readonly BindableProperty ComboBoxDialogContainerCornerRadiusProperty =
            BindableProperty.Create(nameof(ComboBoxDialogContainerCornerRadius), typeof(double), typeof(ComboBoxFormFieldListDialog), 24d);

        /// <summary>
        /// Stored only; nothing in this class reads the list background colours or the selected
        /// text colour to style the rows.
        /// </summary>
        private static readonly BindableProperty ComboBoxDialogListBackgroundNormalColorProperty =
            BindableProperty.Create(nameof(ComboBoxDialogListNormalBackgroundColor), typeof(Color), typeof(ComboBoxFormFieldListDialog), Colors.Transparent);

        private static readonly BindableProperty ComboBoxDialogListBackgroundSelectedColorProperty =
            BindableProperty.Create("ComboBoxDialogListBackgroundSelectedColor", typeof(Color), typeof(ComboBoxFormFieldListDialog), Colors.Transparent);

        private static readonly BindableProperty ComboBoxDialogListNormalTextColorProperty =
            BindableProperty.Create("ComboBoxDialogListNormalTextColor", typeof(Color), typeof(ComboBoxFormFieldListDialog), Colors.Black);

        private static readonly BindableProperty ComboBoxDialogListSelectedTextColorProperty =
            BindableProperty.Create(nameof(ComboBoxDialogListSelectedTextColor), typeof(Color), typeof(ComboBoxFormFieldListDialog), Colors.Black);

        internal Color ComboBoxDialogContainerBackgroundColor
        {
            get => (Color)GetValue(ComboBoxDialogContainerBackgroundColorProperty);
            set => SetValue(ComboBoxDialogContainerBackgroundColorProperty, value);
        }

        internal double ComboBoxDialogContainerCornerRadius
        {
            get => (double)GetValue(ComboBoxDialogContainerCornerRadiusProperty);
            set => SetValue(ComboBoxDialogContainerCornerRadiusProperty, value);
        }

        internal Color ComboBoxDialogListNormalBackgroundColor
        {
            get => (Color)GetValue(ComboBoxDialogListBackgroundNormalColorProperty);
            set => SetValue(ComboBoxDialogListBackgroundNormalColorProperty, value);
        }

        internal Color ComboBoxDialogListSelectedBackgroundColor
        {
            get => (Color)GetValue(ComboBoxDialogListBackgroundSelectedColorProperty);
            set => SetValue(ComboBoxDialogListBackgroundSelectedColorProperty, value);
        }

        internal Color ComboBoxDialogListNormalTextColor
        {
            get => (Color)GetValue(ComboBoxDialogListNormalTextColorProperty);
            set => SetValue(ComboBoxDialogListNormalTextColorProperty, value);
        }

        internal Color ComboBoxDialogListSelectedTextColor
        {
            get => (Color)GetValue(ComboBoxDialogListSelectedTextColorProperty);
            set => SetValue(ComboBoxDialogListSelectedTextColorProperty, value);
        }

        /// <summary>
        /// The field whose Items fill the list and whose SelectedItem receives the checked title;
        /// its PropertyChanged subscription is released in Close.
        /// </summary>
        private ComboBoxFormField comboBoxField;
        SfListView listView;
        Grid dialog;
        /// <summary>
        /// Backing list for the list view, in the same order as the field's Items;
        /// FormListItem_PropertyChanged walks it to keep a single row checked.
        /// </summary>
        List<FormListItem> listSource;
        CustomBorder dialogBorder;
        /// <summary>
        /// Space left for the list after the toolbars and the dialog's vertical padding are taken
        /// off the viewer height.
        /// </summary>
        private double maximumDialogHeight;
        private const double maximumListViewHeight = 500;
        /// <summary>
        /// Half the height of a list row: the row layout requests 20, while the list view gives
        /// each item 2 × 20 = 40.
        /// </summary>
        private const int listItemHeight = 20;
        private const int paddingValue = 24;

        /// <summary>
        /// Requires a non-null comboBoxField, since its PropertyChanged is subscribed straight
        /// away.
        /// </summary>
        internal ComboBoxFormFieldListDialog(ComboBoxFormField comboBoxField, double viewerHeight, double topToolbarHeight, double bottomToolbarHeight)
        {
            // Loads theme resources before any themed property is read, so the border's corner
            // radius and the row colours come from the theme and not from the defaults.
            this.ApplyDynamicStyles();
            this.comboBoxField = comboBoxField;
            this.comboBoxField.PropertyChanged += ComboBoxField_PropertyChanged;
            // Full-size dimming layer behind the dialog; it is added first, so the border added at
            // the end is drawn above it.
            Grid blackgroundGrid = new Grid
            {
                BackgroundColor = Colors.Black,
                Opacity = 0.5,
            };
            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += BackgroundGrid_Tapped;
            blackgroundGrid.GestureRecognizers.Add(tapGesture);
            this.Children.Add(blackgroundGrid);
            dialogBorder = new CustomBorder
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                StrokeShape = new RoundRectangle
                {
                    CornerRadius = this.ComboBoxDialogContainerCornerRadius,
                },
            };
            // The border takes taps inside the dialog for itself, so they do not reach the
            // backdrop handler that closes it.
            TapGestureRecognizer borderTapGesture = new TapGestureRecognizer();
            borderTapGesture.Tapped += DialogBorder_Tapped;
            dialogBorder.GestureRecognizers.Add(borderTapGesture);
            dialog = new Grid
            {
                Padding = paddingValue,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 300,
            };
            Grid listViewGrid = new Grid();
            listView = new SfListView();
            // The radio buttons show the selection, so the list view's own selection highlight is
            // turned off.
            listView.SelectionBackground = Colors.Transparent;
            listView.ItemTapped += ListView_ItemTapped;
            listSource = new List<FormListItem>();
            // Every item whose text equals the field's current SelectedItem starts checked; with
            // no selection, no row is checked.
            for (int itemIndex = 0; itemIndex < comboBoxField.Items.Count(); itemIndex++)
            {
                string item = comboBoxField.Items[itemIndex];
                bool isSelected = false;
                if (comboBoxField.SelectedItem != null)
                {
                    isSelected = comboBoxField.SelectedItem.Equals(item);
                }
                FormListItem listItem = new FormListItem(item,isSelected);
                // Subscribed before the list is bound, so a later IsChecked change on any row,
                // whether from the radio button binding or from a tap, reaches
                // FormListItem_PropertyChanged.
                listItem.PropertyChanged += FormListItem_PropertyChanged;
                listSource.Add(listItem);
            }
            listView.ItemsSource = listSource;
            listView.ItemSize = listItemHeight*2;
            // The text colours are read when each row is created, so a theme change does not
            // recolour rows that already exist.
            listView.ItemTemplate = new DataTemplate(() =>
            {
                HorizontalStackLayout itemLayout = new HorizontalStackLayout
                {
                    Spacing = 1,
                    HeightRequest = listItemHeight,
                };
                Label label = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = ComboBoxDialogListNormalTextColor,
                };
                SfRadioButton radioButton = new SfRadioButton();
                radioButton.BackgroundColor = Colors.Transparent;
                radioButton.VerticalOptions = LayoutOptions.Center;
                radioButton.UncheckedColor = ComboBoxDialogListNormalTextColor;
                label.SetBinding(Label.TextProperty, BindingHelper.CreateBinding<FormListItem, string>("Title", (viewModel) => viewModel.Title));
                // Two-way binding: checking the radio button sets FormListItem.IsChecked, which
                // raises the change that enforces single selection.
                radioButton.SetBinding(SfRadioButton.IsCheckedProperty, BindingHelper.CreateBinding<FormListItem, bool>("IsChecked", (viewModel) => viewModel.IsChecked, (viewModel, value) => viewModel.IsChecked = value, BindingMode.TwoWay));
                radioButton.BindingContextChanged += RadioButton_BindingContextChanged;
                itemLayout.Add(radioButton);
                itemLayout.Add(label);
                return itemLayout;
            });
            // The list grows to fit all items up to the space available. Example: 5 items × 40 =
            // 200; with an 800 high viewer and two 56 high toolbars the limit is 800 − 56 − 56 −
            // 48 = 640, so the list gets 200 and the dialog 248. With 20 items (800) the list
            // stops at 640 and scrolls.
            double visibleChildHeight = comboBoxField.Items.Count() * listView.ItemSize;
            maximumDialogHeight = viewerHeight - topToolbarHeight - bottomToolbarHeight - 48;
            if (maximumDialogHeight > visibleChildHeight)
            {
                listViewGrid.HeightRequest = visibleChildHeight;
            }
            else
            {
                listViewGrid.HeightRequest = maximumDialogHeight;
            }
            Grid.SetRow(listViewGrid, 0);
            dialog.AddRowDefinition(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            listViewGrid.Children.Add(listView);
            dialog.Children.Add(listViewGrid);
            // The extra 48 equals the 24 top and 24 bottom padding of the dialog grid.
            dialog.HeightRequest = listViewGrid.HeightRequest + 48;
            // Applied after the border exists, so its fill and corner radius match the current
            // theme before it is shown.
            this.ApplyDialogStyle();
            dialogBorder.Content = dialog;
            Children.Add(dialogBorder);
        }

        /// <summary>
        /// Any "SelectedItem" change reported by the field closes the dialog, including the one
        /// this dialog causes when a row is checked.
        /// </summary>
        private void ComboBoxField_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
            {
                Close();
            }
        }

        private void BackgroundGrid_Tapped(object sender, TappedEventArgs e)
        {
            Close();
        }

        private void DialogBorder_Tapped(object sender, EventArgs e)
        {
            // Prevent closing the dialog when tapping inside it
        }

        internal event EventHandler<EventArgs> CloseRequested;

        /// <summary>
        /// Restores the themed fill and radius; ApplyLiquidGlassStyle switches the same two
        /// settings to a transparent fill and a fixed radius. A fresh RoundRectangle is set on each
        /// call.
        /// </summary>
        internal void ApplyDialogStyle()
        {
            if (dialogBorder != null)
            {
                dialogBorder.BackgroundColor = ComboBoxDialogContainerBackgroundColor;
                dialogBorder.StrokeShape = new RoundRectangle
                {
                    CornerRadius = ComboBoxDialogContainerCornerRadius
                };
            }
        }

        internal void ApplyLiquidGlassStyle()
        {
            if (dialogBorder != null)
            {
                dialogBorder.BackgroundColor = Colors.Transparent;
                dialogBorder.StrokeShape = new RoundRectangle
                {
                    CornerRadius = LiquidGlassConstants.DialogCornerRadius
                };
            }
        }

        /// <summary>
        /// Runs whenever the list view binds a row to a template instance, so the radio button's
        /// accessibility text always follows the item it shows.
        /// </summary>
        private void RadioButton_BindingContextChanged(object? sender, EventArgs e)
        {
            if (sender is SfRadioButton radioButton && radioButton.BindingContext is FormListItem item)
                radioButton.SetAccessibility(item.Title);
        }

        /// <summary>
        /// FormListItem raises PropertyChanged only for IsChecked, and the setter raises it even
        /// when the value does not change. Only a change to true has any effect: the other rows are
        /// set to false (those changes are ignored here), the checked row becomes the list view's
        /// CurrentItem, and its title is written to the field.
        /// </summary>
        private void FormListItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is FormListItem checkedItem && checkedItem.IsChecked)
            {
                foreach (FormListItem item in listSource)
                {
                    if (item != checkedItem)
                    {
                        item.IsChecked = false;
                    }
                    else
                    {
                        listView.CurrentItem = item;
                    }
                }
                if(comboBoxField != null)
                    comboBoxField.SelectedItem= checkedItem.Title;
            }
        }

        /// <summary>
        /// A tap anywhere on a row selects it, not only a tap on its radio button. Setting
        /// IsChecked already passes through FormListItem_PropertyChanged; the title is then written
        /// again, and the dialog closes.
        /// </summary>
        private void ListView_ItemTapped(object? sender, ItemTappedEventArgs e)
        {
            if (e.DataItem is FormListItem item)
            {
                item.IsChecked = true;
                if (comboBoxField != null)
                    comboBoxField.SelectedItem = item.Title;
                Close();
            }
        }

        /// <summary>
        /// Closes the combo box dialog.
        /// </summary>
        private void Close()
        {
            // Unsubscribing first means that later SelectedItem changes on the field no longer
            // reach this dialog.
            if (comboBoxField != null)
                comboBoxField.PropertyChanged -= ComboBoxField_PropertyChanged;
            this.CloseRequested?.Invoke(this, EventArgs.Empty);
        }
        private void ApplyDynamicStyles()
        {
            // Registers this element for the "SfPdfViewerTheme" resources; OnControlThemeChanged
            // maps those resources onto the bindable properties.
            ThemeElement.InitializeThemeResources(this, "SfPdfViewerTheme");
        }

        /// <inheritdoc/>
        public void OnControlThemeChanged(string oldTheme, string newTheme)
        {
            // Dynamic resources update these properties each time the theme dictionary changes,
            // but the row template and border shape keep the values they had when built until
            // ApplyDialogStyle runs again.
            this.SetDynamicResource(ComboBoxDialogContainerBackgroundColorProperty, "SfPdfViewerNormalDialogBackgroundColor");
            this.SetDynamicResource(ComboBoxDialogContainerCornerRadiusProperty, "SfPdfViewerNormalDialogCornerRadius");
            this.SetDynamicResource(ComboBoxDialogListNormalTextColorProperty, "SfPdfViewerNormalDialogListTextColor");
            this.SetDynamicResource(ComboBoxDialogListSelectedTextColorProperty, "SfPdfViewerSelectedDialogListTextColor");
        }

        /// <inheritdoc/>
        public void OnCommonThemeChanged(string oldTheme, string newTheme)
        {
        }

        /// <summary>
        /// Sets the liquid glass effect for the combo box dialog based on the parameter.
        /// </summary>
        /// <param name="isEnableEffect">Indicates whether the liquid glass effect is enabled or not.</param>
        internal void SetLiquidGlassEffect(bool isEnableEffect)
        {
        }
    }
}
