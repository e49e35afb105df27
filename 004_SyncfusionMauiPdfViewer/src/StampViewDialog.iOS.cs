/*
 * Builds and drives the stamp picker: a two-tab view whose Standard and Custom tabs each show a
 * two-column list bound to the StampsData model. Tapping a standard stamp records its StampType.
 * Tapping a custom stamp records it as CustomStampData. Either tap hides the dialog. Long-pressing
 * a custom stamp makes it EditableStamp and switches the floating button from create mode to
 * delete mode. A click then deletes that stamp, or, with nothing selected, raises the custom-stamp
 * modal event and shows the tablet or mobile creation dialog. Colors come from bindable properties
 * mapped to theme resource keys, and DisposeItem tears the tree down.
 */
using Syncfusion.Maui.Themes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.TabView;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Core.Internals;
using Microsoft.Maui.Devices;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using ItemTappedEventArgs = Syncfusion.Maui.ListView.ItemTappedEventArgs;
namespace Syncfusion.Maui.PdfViewer
{
    internal partial class StampViewDialog : SwipeUpView, IThemeElement
    {
        #region Fields

        /// <summary>
        /// Built once in CreateStampViewDialog, restyled by ApplyLiquidGlassEffect, and set to null
        /// in DisposeItem.
        /// </summary>
        private SfTabView tabView;
        /// <summary>
        /// The single floating button on the Custom tab. Its glyph and colors switch between create
        /// mode (E70D) and delete mode (E70F), depending on whether EditableStamp is set.
        /// </summary>
        private MaterialButton createStampButton;
        /// <summary>
        /// Shared by both tab items. It switches header text color between the Selected and Normal
        /// visual states.
        /// </summary>
        private Style tabItemStyle;
        /// <summary>
        /// Built lazily on the first liquid-glass pass and reused after that.
        /// </summary>
        private Style liquidGlasstabItemStyle;
        private SfPdfViewer pdfViewer;
        /// <summary>
        /// Prefix for every automation id from CreateAutomationId.
        /// </summary>
        private string name;

        #endregion

        #region Bindable Properties

        /// <summary>
        /// Like the other color properties below, this value is read when CreateStampViewDialog
        /// builds the controls, so it is copied into them at that moment.
        /// </summary>
        internal Color StampViewDialogBackgroundColor
        {
            get
            {
                return (Color)GetValue(StampViewDialogBackgroundColorProperty);
            }
            set
            {
                SetValue(StampViewDialogBackgroundColorProperty, value);
            }
        }

        internal Color StampViewDialogTextColor
        {
            get
            {
                return (Color)GetValue(StampViewDialogTextColorProperty);
            }
            set
            {
                SetValue(StampViewDialogTextColorProperty, value);
            }
        }

        internal Color CreateStampButtonBackgroundColor
        {
            get
            {
                return (Color)GetValue(CreateStampButtonBackgroundColorProperty);
            }
            set
            {
                SetValue(CreateStampButtonBackgroundColorProperty, value);
            }
        }

        internal Color CreateStampButtonTextColor
        {
            get
            {
                return (Color)GetValue(CreateStampButtonTextColorProperty);
            }
            set
            {
                SetValue(CreateStampButtonTextColorProperty, value);
            }
        }

        internal Color CreateStampButtonLongPressedBackgroundColor
        {
            get
            {
                return (Color)GetValue(CreateStampButtonLongPressedBackgroundColorProperty);
            }
            set
            {
                SetValue(CreateStampButtonLongPressedBackgroundColorProperty, value);
            }
        }

        internal Color StampListViewSelectedItemBackgroundColor
        {
            get
            {
                return (Color)GetValue(StampListViewSelectedItemBackgroundColorProperty);
            }
            set
            {
                SetValue(StampListViewSelectedItemBackgroundColorProperty, value);
            }
        }

        internal Color StampViewTabViewSelectedTabTextColor
        {
            get
            {
                return (Color)GetValue(StampViewTabViewSelectedTabTextColorProperty);
            }
            set
            {
                SetValue(StampViewTabViewSelectedTabTextColorProperty, value);
            }
        }

        internal Color StampViewTabViewNormalTabTextColor
        {
            get
            {
                return (Color)GetValue(StampViewTabViewNormalTabTextColorProperty);
            }
            set
            {
                SetValue(StampViewTabViewNormalTabTextColorProperty, value);
            }
        }

        internal Color StampViewEditableStampSelectionBorderColor
        {
            get
            {
                return (Color)GetValue(StampViewEditableStampSelectionBorderColorProperty);
            }
            set
            {
                SetValue(StampViewEditableStampSelectionBorderColorProperty, value);
            }
        }

        /// <summary>
        /// Holds the outer selection border of each custom stamp item the template has realized.
        /// The size pass can then walk all of them, and entries are dropped when their item
        /// disappears from the list.
        /// </summary>
        private List<Border> customStampBorders = new List<Border>();

        /// <summary>
        /// The defaults apply until OnControlThemeChanged binds this property to a theme resource
        /// key.
        /// </summary>
        private static readonly BindableProperty StampViewDialogBackgroundColorProperty =
            BindableProperty.Create(
                nameof(StampViewDialogBackgroundColor),
                typeof(Color),
                typeof(StampViewDialog),
                 Color.FromArgb("#EEE8F4"),
                BindingMode.TwoWay);

        private static readonly BindableProperty StampViewDialogTextColorProperty =
            BindableProperty.Create(
                nameof(StampViewDialogTextColor),
                typeof(Color),
                typeof(StampViewDialog),
                 Color.FromArgb("#49454F"),
                BindingMode.TwoWay);

        private static readonly BindableProperty StampViewTabViewSelectedTabTextColorProperty =
            BindableProperty.Create(
                nameof(StampViewTabViewSelectedTabTextColor),
                typeof(Color),
                typeof(StampViewDialog),
                 Color.FromArgb("#6750A4"),
                BindingMode.TwoWay);

        private static readonly BindableProperty StampViewTabViewNormalTabTextColorProperty =
            BindableProperty.Create(
                nameof(StampViewTabViewNormalTabTextColorProperty),
                typeof(Color),
                typeof(StampViewDialog),
                 Color.FromArgb("#49454F"),
                BindingMode.TwoWay);

        private static readonly BindableProperty CreateStampButtonBackgroundColorProperty =
            BindableProperty.Create(
                nameof(CreateStampButtonBackgroundColor),
                typeof(Color),
                typeof(StampViewDialog),
                 Color.FromArgb("#6750A4"),
                BindingMode.TwoWay);

        private static readonly BindableProperty CreateStampButtonTextColorProperty =
            BindableProperty.Create(
                nameof(CreateStampButtonTextColor),
                typeof(Color),
                typeof(StampViewDialog),
                 Color.FromArgb("#FFFFFF"),
                BindingMode.TwoWay);

        private static readonly BindableProperty StampListViewSelectedItemBackgroundColorProperty =
            BindableProperty.Create(
                nameof(StampListViewSelectedItemBackgroundColor),
                typeof(Color),
                typeof(StampViewDialog),
                 Color.FromArgb("#1C1B1F1F"),
                BindingMode.TwoWay);

        private static readonly BindableProperty CreateStampButtonLongPressedBackgroundColorProperty =
            BindableProperty.Create(
                nameof(CreateStampButtonLongPressedBackgroundColor),
                typeof(Color),
                typeof(StampViewDialog),
                 Color.FromArgb("#B3261E"),
                BindingMode.TwoWay);

        private static readonly BindableProperty StampViewEditableStampSelectionBorderColorProperty =
           BindableProperty.Create(
               nameof(StampViewEditableStampSelectionBorderColor),
               typeof(Color),
               typeof(StampViewDialog),
                Color.FromArgb("#1C1B1F"),
               BindingMode.TwoWay);
        #endregion

        #region Internal Properties

        /// <summary>
        /// Bound to StampsData.StandardStampItems and shown on the Standard tab.
        /// </summary>
        internal SfListView StandardStampListView { get; set; }

        internal SfListView CustomStampListView { get; set; }

        /// <summary>
        /// Serves as the dialog's BindingContext. DisposeItem clears its collections and sets it to
        /// null.
        /// </summary>
        internal StampsData StampsData { get; set; }

        /// <summary>
        /// The custom stamp picked by long press, or null. While it is set, the floating button is
        /// in delete mode. A tap on the Custom tab header, a tap on a custom item, or a button
        /// click clears it.
        /// </summary>
        internal StandardStamps EditableStamp { get; set; }

        /// <summary>
        /// Checked on the creation dialogs in Button_Clicked, so each one is added to the viewer's
        /// children only once and is only toggled after that.
        /// </summary>
        internal bool IsAddedInView { get; set; }

        /// <summary>
        /// Set from the label text of the tapped standard stamp.
        /// </summary>
        internal StampType StampType { get; set; }

        /// <summary>
        /// The custom stamp tapped most recently. It is set together with CustomStamp = true.
        /// </summary>
        internal StandardStamps CustomStampData { get; set; }

        internal bool CustomStamp { get; set; }
        #endregion

        #region Private methods
        /// <summary>
        /// The localized header falls back to the English text when the lookup returns null.
        /// </summary>
        private string standardStampText = SfPdfViewerResources.GetLocalizedString("StandardStamps") ?? "Standard Stamps";
        private string customStampText = SfPdfViewerResources.GetLocalizedString("CustomStamps") ?? "Custom Stamps";

        /// <summary>
        /// Builds the full view tree in a fixed order: the tab style, the Standard tab with its
        /// list, the Custom tab with its list and floating button, the tab-size handler, and
        /// finally AddContent. Colors are read from the bindable properties as each control is
        /// created.
        /// </summary>
        void CreateStampViewDialog()
        {
            tabView = new SfTabView()
            {
                BackgroundColor = StampViewDialogBackgroundColor,
                TabBarSize = ToolbarConstants.StampTabBarHeight,
                EnableSwiping = false
            };
            // Both visual states set only TextColor. The same Style instance goes to both tabs so
            // their headers behave alike.
            tabItemStyle = new Style(typeof(SfTabItem));

            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter
            {
                Property = SfTabItem.TextColorProperty,
                Value = StampViewTabViewSelectedTabTextColor
            });

            var normalState = new VisualState { Name = "Normal" };
            normalState.Setters.Add(new Setter
            {
                Property = SfTabItem.TextColorProperty,
                Value = StampViewTabViewNormalTabTextColor,
            });

            var visualGroup = new VisualStateGroup();
            visualGroup.States.Add(selectedState);
            visualGroup.States.Add(normalState);

            tabItemStyle.Setters.Add(new Setter
            {
                Property = VisualStateManager.VisualStateGroupsProperty,
                Value = new VisualStateGroupList { visualGroup }
            });

            // For example, the prefix "StampDialog" gives the id
            // "StampDialogStandardStampsTabItem".
            SfTabItem standardStampsTabItem = new SfTabItem
            {
                Header = standardStampText,
                AutomationId = CreateAutomationId("StandardStampsTabItem"),
            };

            // The height is fixed at 295 and each row is 40 tall. The GridLayout below puts two
            // stamps in each row.
            StandardStampListView = new SfListView
            {
                HeightRequest = 295,
                ItemSize = 40,
            };

            // The path resolves against StampsData, because the dialog's BindingContext is
            // inherited by the list.
            StandardStampListView.SetBinding(SfListView.ItemsSourceProperty, BindingHelper.CreateBinding(nameof(StampsData.StandardStampItems), (StampsData viewModel) => viewModel.StandardStampItems));

            StandardStampListView.ItemTapped += StandardStampsListView_ItemTapped;

            StandardStampListView.ItemsLayout = new GridLayout { SpanCount = 2 };
            // Each standard item is a Border with size, stroke and background bound to the
            // StandardStamps item. It holds a centered bold label in the icon font and sits in a
            // padded StackLayout.
            StandardStampListView.ItemTemplate = new DataTemplate(() =>
            {
                var border = new Border
                {
                    StrokeThickness = 2
                };

                border.SetBinding(Border.StrokeProperty, BindingHelper.CreateBinding(nameof(StandardStamps.BorderColor), (StandardStamps viewModel) => viewModel.BorderColor));
                border.SetBinding(HeightRequestProperty, BindingHelper.CreateBinding(nameof(StandardStamps.BorderHeight), (StandardStamps viewModel) => viewModel.BorderHeight));
                border.SetBinding(WidthRequestProperty, BindingHelper.CreateBinding(nameof(StandardStamps.BorderWidth), (StandardStamps viewModel) => viewModel.BorderWidth));
                border.SetBinding(BackgroundProperty, BindingHelper.CreateBinding(nameof(StandardStamps.BorderBackground), (StandardStamps viewModel) => viewModel.BorderBackground));

                var label = new Label
                {
                    CharacterSpacing = 0.1,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = "MauiMaterialAssets",
                    FontAutoScalingEnabled = false
                };

                label.SetBinding(Label.TextProperty, BindingHelper.CreateBinding(nameof(StandardStamps.LabelText), (StandardStamps viewModel) => viewModel.LabelText));
                label.SetBinding(Label.TextColorProperty, BindingHelper.CreateBinding(nameof(StandardStamps.LabelTextColor), (StandardStamps viewModel) => viewModel.LabelTextColor));

                border.Content = label;
                StandardStampListView.SelectedItem = StampListViewSelectedItemBackgroundColor;

                var stackTemplate = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Padding = new Thickness(19, 4, 19, 0),
                    Spacing = 0
                };
                stackTemplate.Children.Add(border);

                return stackTemplate;
            });

            standardStampsTabItem.Content = StandardStampListView;
            standardStampsTabItem.Style = tabItemStyle;

            // The Custom tab reuses the same tab style as the Standard tab.
            SfTabItem customStampsTabItem = new SfTabItem
            {
                Header = customStampText,
                AutomationId = CreateAutomationId("CustomStampsTabItem"),
                Style = tabItemStyle
            };

            // A tap on the Custom tab header runs TapGestureRecognizer_Tapped, which drops any
            // long-press selection and returns the button to create mode.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += TapGestureRecognizer_Tapped;
            customStampsTabItem.GestureRecognizers.Add(tapGestureRecognizer);

            // The grid stacks the list and the floating button in the same cell. The button's End
            // alignment and margin pin it to the bottom-right corner above the list.
            var grid = new Grid
            {
                Padding = new Thickness(0, 4, 0, 0)
            };

            CustomStampListView = new SfListView
            {
                HeightRequest = 295,
                ItemSize = 40
            };

            CustomStampListView.SetBinding(SfListView.ItemsSourceProperty, BindingHelper.CreateBinding(nameof(StampsData.CustomStampItems), (StampsData viewModel) => viewModel.CustomStampItems));

            CustomStampListView.ItemTapped += CustomStampListView_ItemTapped;

            CustomStampListView.ItemLongPress += CustomStampListView_ItemLongPress;

            CustomStampListView.ItemsLayout = new GridLayout { SpanCount = 2 };
            // Each custom item uses two nested borders. The inner border draws the stamp itself
            // from the item's bound colors and size. The outer border is bound to
            // SelectionBorderColor and SelectionStrokeWidth, so the long-press highlight appears
            // as a ring around the stamp.
            CustomStampListView.ItemTemplate = new DataTemplate(() =>
            {
                var borderTemplate = new Border()
                {
                    StrokeThickness = 2,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 4, 0, 4)
                };

                borderTemplate.SetBinding(Border.StrokeProperty, BindingHelper.CreateBinding(nameof(StandardStamps.BorderColor), (StandardStamps viewModel) => viewModel.BorderColor));
                borderTemplate.SetBinding(HeightRequestProperty, BindingHelper.CreateBinding(nameof(StandardStamps.BorderHeight), (StandardStamps viewModel) => viewModel.BorderHeight));
                borderTemplate.SetBinding(WidthRequestProperty, BindingHelper.CreateBinding(nameof(StandardStamps.BorderWidth), (StandardStamps viewModel) => viewModel.BorderWidth));
                borderTemplate.SetBinding(BackgroundProperty, BindingHelper.CreateBinding(nameof(StandardStamps.BorderBackground), (StandardStamps viewModel) => viewModel.BorderBackground));

                var labelTemplate = new Label
                {
                    CharacterSpacing = 0.1,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Fill,
                    FontFamily = "MauiMaterialAssets",
                    LineBreakMode = LineBreakMode.TailTruncation
                };

                labelTemplate.SetBinding(Label.TextProperty, BindingHelper.CreateBinding(nameof(StandardStamps.LabelText), (StandardStamps viewModel) => viewModel.LabelText));
                labelTemplate.SetBinding(Label.TextColorProperty, BindingHelper.CreateBinding(nameof(StandardStamps.LabelTextColor), (StandardStamps viewModel) => viewModel.LabelTextColor));

                borderTemplate.Content = labelTemplate;
                var borderTemplate1 = new Border()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Stroke = Colors.Transparent,
                    StrokeThickness = 0,
                    Padding = new Thickness(5, 4, 5, 4),
                    Content = borderTemplate
                };
                // Every realized item adds its outer border here. The ItemDisappearing handler
                // below removes it again.
                customStampBorders.Add(borderTemplate1);
                // Whenever the inner border is laid out at a new size, the item is checked against
                // half the viewer's width and narrowed if it is wider.
                borderTemplate.SizeChanged += (s, e) =>
                {
                    AdjustCustomStampSize(borderTemplate1);
                };


                borderTemplate1.SetBinding(Border.StrokeProperty, BindingHelper.CreateBinding(nameof(StandardStamps.SelectionBorderColor), (StandardStamps viewModel) => viewModel.SelectionBorderColor));
                borderTemplate1.SetBinding(Border.StrokeThicknessProperty, BindingHelper.CreateBinding(nameof(StandardStamps.SelectionStrokeWidth), (StandardStamps viewModel) => viewModel.SelectionStrokeWidth));
                return borderTemplate1;
            });

            // Matches the leaving item by BindingContext and removes the first border bound to it,
            // so the size pass no longer visits that border. Items of any other type are ignored.
            CustomStampListView.ItemDisappearing += (s, e) =>
            {
                var deletedItem = e.DataItem;
                if (deletedItem is StandardStamps deletedStamp)
                {
                    var removedBorder = customStampBorders.FirstOrDefault(border => border.BindingContext == deletedStamp);
                    if (removedBorder != null)
                    {
                        customStampBorders.Remove(removedBorder);
                    }
                }
            };
            // Starts in create mode. Long press switches it to delete mode, and the tap, click and
            // header handlers switch it back.
            createStampButton = new MaterialButton
            {
                Text = "\uE70D",
                NormalTextColor = CreateStampButtonTextColor,
                Margin = new Thickness(0, 0, 16, 16),
                FontFamily = "MauiMaterialAssets",
                HeightRequest = 56,
                WidthRequest = 56,
                NormalFontSize = 24,
                FontAutoScalingEnabled = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                CornerRadius = DeviceInfo.Platform == DevicePlatform.iOS ? 28 : 100,
                AutomationId = CreateAutomationId("CustomStampCreateButton"),
                NormalBackgroundColor = CreateStampButtonBackgroundColor
            };

            createStampButton.Clicked += Button_Clicked;

            grid.Children.Add(CustomStampListView);
            grid.Children.Add(createStampButton);

            customStampsTabItem.Content = grid;

            tabView.Items.Add(standardStampsTabItem);
            tabView.Items.Add(customStampsTabItem);

            // Adjust custom stamp sizes whenever the custom stamps tab size changes
            customStampsTabItem.SizeChanged += (s, e) =>
            {
                if (customStampBorders is { Count: > 0 })
                {
                    foreach (var border in customStampBorders)
                    {
                        if (border is Border borderToAdjust)
                        {
                            // recalculate sizes for all custom stamp borders when the custom tab size changes
                            AdjustCustomStampSize(borderToAdjust);
                        }
                    }
                }
            };
            // The tab view becomes the content of this swipe-up view.
            AddContent(tabView, this);
        }

        /// <summary>
        /// Limits a custom item to half the viewer's width, minus 5 on each side. For example, with
        /// a viewer width of 400, the half is 200 and the target is 190. An inner border measured
        /// at 220 gets a WidthRequest of 190, and its label gets 190 minus twice the stroke (2),
        /// which is 186. An inner border already 200 wide or narrower is left unchanged.
        /// </summary>
        internal void AdjustCustomStampSize(Border selectionBorder, bool isTestMode = false)
        {
            var viewWidth = pdfViewer?.Width ?? 0;
            var oldWidth = viewWidth / 2;
            double spacing = 5;
            var newWidth = oldWidth - spacing * 2;

            // Does nothing unless the outer border wraps an inner Border that itself wraps a
            // Label, which is the shape the custom item template builds.
            if (selectionBorder?.Content is Border borderTemplate && borderTemplate.Width > oldWidth && borderTemplate.Content is Label labelTemplate)
            {
                labelTemplate.WidthRequest = newWidth - (borderTemplate.StrokeThickness * 2);
                borderTemplate.WidthRequest = newWidth;
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
        {
            // Does something only while a stamp is selected. It then clears that stamp's
            // highlight, drops the selection and returns the button to create mode.
            if (EditableStamp != null && createStampButton != null)
            {
                EditableStamp.SelectionBorderColor = Colors.Transparent;
                EditableStamp.SelectionStrokeWidth = 0;
                EditableStamp = null;
                createStampButton.Text = "\uE70D";
                createStampButton.BackgroundColor = CreateStampButtonBackgroundColor;
            }
        }

        /// <summary>
        /// Any earlier selection is cleared first, so at most one custom stamp is highlighted. The
        /// pressed item is then found in CustomStampItems by reference, given a 2-unit ring in the
        /// selection color, and the button switches to delete mode.
        /// </summary>
        private void CustomStampListView_ItemLongPress(object sender, ItemLongPressEventArgs e)
        {
            if (EditableStamp != null)
            {
                EditableStamp.SelectionBorderColor = Colors.Transparent;
                EditableStamp.SelectionStrokeWidth = 0;
                EditableStamp = null;
            }

            if (e?.DataItem is not null && createStampButton != null)
            {
                // The == comparison against the pressed item matches the same StandardStamps
                // instance.
                EditableStamp = StampsData?.CustomStampItems?.FirstOrDefault(i => i == e.DataItem as StandardStamps);
                if (EditableStamp != null)
                {
                    EditableStamp.SelectionBorderColor = StampViewEditableStampSelectionBorderColor;
                    EditableStamp.SelectionStrokeWidth = 2;
                }
                createStampButton.Text = "\uE70F";
                createStampButton.BackgroundColor = CreateStampButtonLongPressedBackgroundColor;
            }
        }

        /// <summary>
        /// Has two modes. If a stamp is selected, the click deletes it from the custom collection
        /// and resets the button. Otherwise the dialog hides and the custom-stamp modal event is
        /// raised. If no handler cancels it, the creation dialog is shown or toggled.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            if (pdfViewer is null)
                return;

            if (EditableStamp != null && createStampButton != null)
            {
                // Removing the item from the bound collection takes it out of the custom list.
                StampsData?.CustomStampItems?.Remove(EditableStamp);
                EditableStamp = null;
                createStampButton.Text = "\uE70D";
                createStampButton.TextColor = CreateStampButtonTextColor;
                createStampButton.BackgroundColor = CreateStampButtonBackgroundColor;
            }
            else
            {
                // The picker is hidden before the event is raised, so it is already closed whether
                // or not a handler cancels.
                IsVisible = false;
                // A handler can set Cancel on these args to stop the creation dialog from
                // appearing.
                AnnotationModalViewAppearingEventArgs args = new(null);
                pdfViewer.OnCustomStampModalViewAppearing(args);

                if (!args.Cancel)
                {
                    // Tablets use CustomStampViewDialog and other idioms use
                    // CustomStampViewDialogMobile. On its first use, each one is added to the
                    // viewer's children and marked as added. Later clicks only flip its
                    // visibility.
                    if (pdfViewer.CustomStampViewDialog != null && DeviceInfo.Current.Idiom == DeviceIdiom.Tablet)
                    {
                        if (!pdfViewer.CustomStampViewDialog.IsAddedInView)
                        {
                            pdfViewer.CustomStampViewDialog.IsAddedInView = true;
                            pdfViewer.Children.Add(pdfViewer.CustomStampViewDialog);
                            pdfViewer.CustomStampViewDialog.IsVisible = true;
                        }
                        else
                        {
                            pdfViewer.CustomStampViewDialog.IsVisible = !pdfViewer.CustomStampViewDialog.IsVisible;
                        }
                        // The liquid-glass setting is passed on only when the tablet dialog ends
                        // up visible.
                        if (pdfViewer.CustomStampViewDialog.IsVisible) pdfViewer.CustomStampViewDialog.SetLiquidGlassEffect(pdfViewer.EnableLiquidGlassEffect);
                    }
                    else if (pdfViewer.CustomStampViewDialogMobile != null)
                    {
                        if (!pdfViewer.CustomStampViewDialogMobile.IsAddedInView)
                        {
                            pdfViewer.CustomStampViewDialogMobile.IsAddedInView = true;
                            pdfViewer.Children.Add(pdfViewer.CustomStampViewDialogMobile);
                            // Only on the first add is the mobile dialog's entry given focus, so
                            // the user can type the stamp text at once.
                            pdfViewer.CustomStampViewDialogMobile?.customStampDialogLayout?.CustomEntry?.Focus();
                        }
                        else
                        {
                            pdfViewer.CustomStampViewDialogMobile.IsVisible = !pdfViewer.CustomStampViewDialogMobile.IsVisible;
                        }
                    }
                }
                else if (pdfViewer != null)
                {
                    // When a handler cancels, annotation mode is reset to None.
                    pdfViewer.AnnotationMode = AnnotationMode.None;
                }
            }
        }

        /// <summary>
        /// Removes the list's selection highlight, records the StampType mapped from the tapped
        /// stamp's label, shows the tap-to-add toast and hides the dialog. The dialog hides even
        /// when the item is not a stamp with a label.
        /// </summary>
        void StandardStampsListView_ItemTapped(object? sender, ItemTappedEventArgs e)
        {
            SfListView? listView = sender as SfListView;
            if (listView is not null)
                listView.SelectionBackground = Colors.Transparent;

            if (e.DataItem is StandardStamps viewModel && viewModel.LabelText != null)
            {
                StampType = viewModel.GetStampType(viewModel.LabelText);
                pdfViewer?.ShowToast(SfPdfViewerResources.GetLocalizedString("AddStampToastMessage") ?? "Tap to add the Stamp", LayoutOptions.Center);
            }

            IsVisible = false;
        }

        /// <summary>
        /// A tap while a stamp is selected only clears that selection and resets the button, and
        /// the dialog stays open. Only a tap with nothing selected picks the stamp and closes the
        /// dialog.
        /// </summary>
        void CustomStampListView_ItemTapped(object? sender, ItemTappedEventArgs e)
        {
            SfListView? listView = sender as SfListView;
            if (listView is not null)
                listView.SelectionBackground = Colors.Transparent;

            if (EditableStamp != null && createStampButton != null)
            {
                EditableStamp.SelectionBorderColor = Colors.Transparent;
                EditableStamp.SelectionStrokeWidth = 0;
                EditableStamp = null;
                createStampButton.Text = "\uE70D";
                createStampButton.TextColor = CreateStampButtonTextColor;
                createStampButton.BackgroundColor = CreateStampButtonBackgroundColor;
            }
            else
            {
                // An explicit cast: a data item of another type throws InvalidCastException, and a
                // null item stores null.
                CustomStampData = (StandardStamps)e.DataItem;
                CustomStamp = true;
                pdfViewer?.ShowToast(SfPdfViewerResources.GetLocalizedString("AddStampToastMessage") ?? "Tap to add the Stamp", LayoutOptions.Center);
                IsVisible = false;
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Dispose the item.
        /// </summary>
        internal void DisposeItem()
        {
            // Each control is emptied first, then has its handler detached, then is set to null.
            // The model's collections are cleared the same way before the model itself is dropped.
            if (tabView is not null)
            {
                tabView.Items.Clear();
                tabView.ItemsSource?.Clear();
                tabView.ItemsSource = null;
                tabView.Handler = null;
                tabView = null;
            }
            if (StandardStampListView != null)
            {
                StandardStampListView.Clear();
                StandardStampListView.Handler = null;
                StandardStampListView = null;
            }
            if (CustomStampListView != null)
            {
                CustomStampListView.Clear();
                CustomStampListView.Handler = null;
                CustomStampListView = null;
            }
            if (StampsData != null)
            {
                StampsData.StandardStampItems = null;
                StampsData.CustomStampItems = null;
                StampsData = null;
            }
            EditableStamp = null;
            createStampButton = null;
            pdfViewer = null;
            CustomStampData = null;
            // Children are removed from the last index to the first, so each RemoveAt index stays
            // valid as the collection shrinks.
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                Children.RemoveAt(i);
            }
        }

        #endregion

        #region Properties
        internal void SetLiquidGlassEffect(bool isEffectEnable)
        {
        }

        /// <summary>
        /// When the effect is on, the button takes the liquid-glass colors, the tab view gets a
        /// transparent background and a tinted indicator, and every tab item takes the cached
        /// liquid-glass style. When it is off, the button takes the themed colors again, the
        /// indicator gets a fixed brush, and the tabs get tabItemStyle back.
        /// </summary>
        private void ApplyLiquidGlassEffect(bool isEffectEnable)
        {
            if (isEffectEnable)
            {
                if (createStampButton != null)
                {
                    createStampButton.NormalTextColor = LiquidGlassConstants.PrimaryButtonTextColor;
                    createStampButton.NormalBackgroundColor = LiquidGlassConstants.PrimaryButtonBackgroundColor;
                }

                if (tabView != null)
                {
                    tabView.BackgroundColor = Colors.Transparent;
                    tabView.IndicatorBackground = LiquidGlassConstants.TabViewSelectionColor;
                }
                // The liquid-glass style is built only once and reused on later calls.
                if (liquidGlasstabItemStyle == null)
                {
                    liquidGlasstabItemStyle = GetLiquidGlassTabStyle();
                }
                if (tabView != null && tabView.Items != null)
                {
                    foreach (var tabItem in tabView.Items)
                    {
                        tabItem.Style = liquidGlasstabItemStyle;
                    }
                }
            }
            else
            {
                if (createStampButton != null)
                {
                    createStampButton.NormalTextColor = CreateStampButtonTextColor;
                    createStampButton.NormalBackgroundColor = CreateStampButtonBackgroundColor;
                }
               
                if (tabView != null)
                {
                    tabView.IndicatorBackground = new SolidColorBrush(Color.FromArgb("#6750A4"));
                }
                if (tabView != null && tabView.Items != null)
                {
                    foreach (var tabItem in tabView.Items)
                    {
                        tabItem.Style = tabItemStyle;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a tab style with four visual states. Normal and NormalFilled use the normal color
        /// at font size 14. Selected and SelectedFilled use the selection color at font size 16, so
        /// the active header stands out by both color and size.
        /// </summary>
        private Style GetLiquidGlassTabStyle()
        {
            var style = new Style(typeof(SfTabItem));

            style.Setters.Add(new Setter
            {
                Property = VisualStateManager.VisualStateGroupsProperty,
                Value = new VisualStateGroupList
                {
                    new VisualStateGroup
                    {
                        States =
                        {
                            // Normal state - default colors
                            new VisualState
                            {
                                Name = "Normal",
                                Setters =
                                {
                                    new Setter { Property = SfTabItem.TextColorProperty, Value = LiquidGlassConstants.TabViewNormalColor },
                                    new Setter { Property = SfTabItem.FontSizeProperty, Value = 14 }
                                }
                            },
                            
                            // Selected state - accent colors
                            new VisualState
                            {
                                Name = "Selected",
                                Setters =
                                {
                                    new Setter { Property = SfTabItem.TextColorProperty, Value = LiquidGlassConstants.TabViewSelectionColor },
                                    new Setter { Property = SfTabItem.FontSizeProperty, Value = 16 },
                                }
                            },

                            // NormalFilled state - default colors
                            new VisualState
                            {
                                Name = "NormalFilled",
                                Setters =
                                {
                                    new Setter { Property = SfTabItem.TextColorProperty, Value = LiquidGlassConstants.TabViewNormalColor },
                                    new Setter { Property = SfTabItem.FontSizeProperty, Value = 14}
                                }
                            },

                            // SelectedFilled state - accent colors
                            new VisualState
                            {
                                Name = "SelectedFilled",
                                Setters =
                                {
                                    new Setter { Property = SfTabItem.TextColorProperty, Value = LiquidGlassConstants.TabViewSelectionColor },
                                    new Setter { Property = SfTabItem.FontSizeProperty, Value = 16},
                                }
                            },
                        }
                    }
                }
            });

            return style;
        }

        /// <summary>
        /// Joins the "StampDialog" prefix and the view name, then removes every space.
        /// </summary>
        private string CreateAutomationId(string viewName)
        {
            return (name + viewName).Replace(" ", "");
        }
        #endregion

        #region Theming
        /// <summary>
        /// Registers this dialog with the "SfPdfViewerTheme" theme resources. The constructor calls
        /// it before any control reads the color properties.
        /// </summary>
        private void ApplyDynamicStyles()
        {
            ThemeElement.InitializeThemeResources(this, "SfPdfViewerTheme");
        }

        /// <summary>
        /// Binds each color property to its theme resource key, so a theme change updates the
        /// property values.
        /// </summary>
        public void OnControlThemeChanged(string oldTheme, string newTheme)
        {
            this.SetDynamicResource(StampViewDialogBackgroundColorProperty, "SfPdfViewerStampListViewBackgroundColor");
            this.SetDynamicResource(StampViewDialogTextColorProperty, "SfPdfViewerStampListViewTextColor");
            this.SetDynamicResource(CreateStampButtonBackgroundColorProperty, "SfPdfViewerCreateStampButtonBackgroundColor");
            this.SetDynamicResource(CreateStampButtonTextColorProperty, "SfPdfViewerCreateStampButtonTextColor");
            this.SetDynamicResource(CreateStampButtonLongPressedBackgroundColorProperty, "SfPdfViewerCreateStampButtonLongPressedBackgroundColor");
            this.SetDynamicResource(StampListViewSelectedItemBackgroundColorProperty, "SfPdfViewerStampListViewSelectedItemBackgroundColor");
            this.SetDynamicResource(StampViewTabViewNormalTabTextColorProperty, "SfPdfViewerStampViewTabViewNormalTabTextColor");
            this.SetDynamicResource(StampViewTabViewSelectedTabTextColorProperty, "SfPdfViewerStampViewTabViewSelectedTabTextColor");
            this.SetDynamicResource(StampViewEditableStampSelectionBorderColorProperty, "SfPdfViewerStampViewEditableStampSelectionBorderColor");
        }

        public void OnCommonThemeChanged(string oldTheme, string newTheme)
        {
        }

        #endregion
    }
}
