// Stamps to pick from: the standard stamps (label and colours of each stamp type) and the custom
// stamps made in the custom stamp dialog (their picture), the desktop lists that show them, and
// the desktop custom stamp dialog with its layout (text, colours, preview).
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.ListView;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>One stamp of a stamp list: its label, colours and size, and the picture of a custom stamp.</summary>
    internal class StandardStamps : INotifyPropertyChanged
    {
        private static readonly (StampType Type, string Label)[] Labels =
        [
            (StampType.Approved, "APPROVED"), (StampType.AsIs, "AS IS"), (StampType.Completed, "COMPLETED"), (StampType.Confidential, "CONFIDENTIAL"),
            (StampType.Departmental, "DEPARTMENTAL"), (StampType.Draft, "DRAFT"), (StampType.Expired, "EXPIRED"), (StampType.Final, "FINAL"),
            (StampType.ForComment, "FOR COMMENT"), (StampType.ForPublicRelease, "FOR PUBLIC RELEASE"), (StampType.InformationOnly, "INFORMATION ONLY"),
            (StampType.NotApproved, "NOT APPROVED"), (StampType.NotForPublicRelease, "NOT FOR PUBLIC RELEASE"), (StampType.PreliminaryResults, "PRELIMINARY RESULTS"),
            (StampType.Void, "VOID"),
        ];

        private string? labelText;
        private Color? labelTextColor;
        private Color? borderBackground;
        private Color? borderColor;
        private double? borderWidth;
        private double borderHeight = 36;
        private Color selectionBorderColor = Colors.Transparent;
        private double selectionStrokeWidth;

        public event PropertyChangedEventHandler? PropertyChanged;

        public string? LabelText { get => labelText; set => Set(ref labelText, value); }
        public Color? LabelTextColor { get => labelTextColor; set => Set(ref labelTextColor, value); }
        public Color? BorderBackground { get => borderBackground; set => Set(ref borderBackground, value); }
        public Color? BorderColor { get => borderColor; set => Set(ref borderColor, value); }
        public double? BorderWidth { get => borderWidth; set => Set(ref borderWidth, value); }
        public double BorderHeight { get => borderHeight; set => Set(ref borderHeight, value); }
        public Color SelectionBorderColor { get => selectionBorderColor; set => Set(ref selectionBorderColor, value); }
        public double SelectionStrokeWidth { get => selectionStrokeWidth; set => Set(ref selectionStrokeWidth, value); }

        /// <summary>The picture of a custom stamp (PNG).</summary>
        public Stream? StampImageStream { get; set; }

        /// <summary>The stamp type whose label the text is (Draft when none is).</summary>
        internal StampType GetStampType(string label)
            => Labels.FirstOrDefault(l => string.Equals(l.Label, label, StringComparison.OrdinalIgnoreCase)) is { Label: not null } found ? found.Type : StampType.Draft;

        /// <summary>The standard stamp of a type, in the colours the stamp annotation draws it in.</summary>
        internal static StandardStamps Of(StampType type)
        {
            (string stroke, string background) = type switch
            {
                StampType.Approved or StampType.Final or StampType.Completed => ("#416a1c", "#ecf3e5"),
                StampType.NotApproved or StampType.Void => ("#910f05", "#fce2e0"),
                _ => ("#182564", "#dde5f2"),
            };
            return new StandardStamps
            {
                LabelText = Labels.First(l => l.Type == type).Label,
                LabelTextColor = Color.FromArgb(stroke),
                BorderColor = Color.FromArgb(stroke),
                BorderBackground = Color.FromArgb(background),
            };
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>The standard stamps and the custom stamps made so far.</summary>
    internal class StampsData : INotifyPropertyChanged
    {
        private ObservableCollection<StandardStamps>? standardStampItems = new(Enum.GetValues<StampType>().Select(StandardStamps.Of));
        private ObservableCollection<StandardStamps>? customStampItems = new();

        public event PropertyChangedEventHandler? PropertyChanged;

        public ObservableCollection<StandardStamps>? StandardStampItems
        {
            get => standardStampItems;
            set { standardStampItems = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StandardStampItems))); }
        }

        public ObservableCollection<StandardStamps>? CustomStampItems
        {
            get => customStampItems;
            set { customStampItems = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CustomStampItems))); }
        }
    }

    /// <summary>The desktop list of standard or custom stamps; a stamp picked is put on the page at the next tap.</summary>
    internal class StampListView : ContentView
    {
        private readonly SfPdfViewer pdfViewer;
        private readonly SfListView listView;

        internal StampListView(SfPdfViewer pdfViewer, bool customStamps)
        {
            this.pdfViewer = pdfViewer;
            CustomStamp = customStamps;
            StampsData = pdfViewer.StampViewDialogMobile?.StampsData ?? new StampsData();
            listView = new SfListView
            {
                ItemsSource = customStamps ? StampsData.CustomStampItems : StampsData.StandardStampItems,
                ItemTemplate = new DataTemplate(CreateItem),
                WidthRequest = 240,
                HeightRequest = 320,
            };
            listView.ItemTapped += ListView_ItemTapped;
            Content = new Border
            {
                BackgroundColor = pdfViewer.PageSizeListViewBackgroundColor,
                StrokeShape = new RoundRectangle { CornerRadius = 8 },
                Content = listView,
            };
            ZIndex = 2;
        }

        /// <summary>The list shows the custom stamps (a custom stamp was made).</summary>
        internal bool CustomStamp { get; set; }

        internal StampsData StampsData { get; }

        internal bool IsAddedInView { get; set; }

        internal void DisposeItem() => listView.ItemTapped -= ListView_ItemTapped;

        private void ListView_ItemTapped(object? sender, Syncfusion.Maui.ListView.ItemTappedEventArgs e)
        {
            if (e.DataItem is not StandardStamps stamp)
                return;
            if (stamp.StampImageStream is not null)
                pdfViewer.PendingCustomStamp = stamp;
            else
            {
                pdfViewer.PendingCustomStamp = null;
                pdfViewer.PendingStampType = stamp.GetStampType(stamp.LabelText ?? string.Empty);
            }
            IsVisible = false;
            pdfViewer.AnnotationMode = AnnotationMode.Stamp;
            pdfViewer.ShowToast(SfPdfViewerResources.GetLocalizedString("AddStampToastMessage"), LayoutOptions.Center);
        }

        private static object CreateItem()
        {
            var label = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
            label.SetBinding(Label.TextProperty, nameof(StandardStamps.LabelText));
            label.SetBinding(Label.TextColorProperty, nameof(StandardStamps.LabelTextColor));
            var border = new Border { Margin = new Thickness(8, 4), Padding = new Thickness(8, 0), StrokeShape = new RoundRectangle { CornerRadius = 4 }, Content = label };
            border.SetBinding(Border.StrokeProperty, nameof(StandardStamps.BorderColor));
            border.SetBinding(BackgroundColorProperty, nameof(StandardStamps.BorderBackground));
            border.SetBinding(HeightRequestProperty, nameof(StandardStamps.BorderHeight));
            return border;
        }
    }

    /// <summary>The custom stamp editor: the text, its colour and the background, with a preview of the stamp.</summary>
    internal class CustomStampDialogLayout
    {
        private static readonly Color[] TextColors = [Color.FromArgb("#182564"), Color.FromArgb("#416a1c"), Color.FromArgb("#910f05"), Colors.Black];
        private static readonly Color[] Backgrounds = [Color.FromArgb("#dde5f2"), Color.FromArgb("#ecf3e5"), Color.FromArgb("#fce2e0"), Colors.White];
        private readonly View owner;

        /// <param name="owner">The dialog the editor fills (the editor follows its flow direction).</param>
        internal CustomStampDialogLayout(View owner) => this.owner = owner;

        internal Entry? CustomEntry { get; private set; }

        internal Border? CustomStampBorder { get; private set; }

        internal Label? CustomStampLabel { get; private set; }

        /// <summary>Builds the editor (once) and returns it.</summary>
        internal Grid BuildStampLayout()
        {
            CustomStampLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold, FontSize = 18 };
            CustomStampBorder = new Border { HeightRequest = 48, MinimumWidthRequest = 120, Padding = new Thickness(12, 0), StrokeThickness = 2, StrokeShape = new RoundRectangle { CornerRadius = 6 }, Content = CustomStampLabel, HorizontalOptions = LayoutOptions.Center };
            CustomEntry = new Entry { Placeholder = SfPdfViewerResources.GetLocalizedString("CustomStampPlaceholder") };
            CustomEntry.TextChanged += (_, e) => CustomStampLabel.Text = e.NewTextValue?.ToUpperInvariant();
            var textColors = new HorizontalStackLayout { Spacing = 8 };
            for (int i = 0; i < TextColors.Length; i++)
            {
                int index = i;
                var swatch = new Border { WidthRequest = 28, HeightRequest = 28, BackgroundColor = TextColors[i], StrokeShape = new RoundRectangle { CornerRadius = 14 } };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (_, _) => Apply(index);
                swatch.GestureRecognizers.Add(tap);
                textColors.Add(swatch);
            }
            InitializeDialog();
            return new Grid
            {
                FlowDirection = owner.FlowDirection,
                Children = { new VerticalStackLayout { Spacing = 12, Padding = new Thickness(16), Children = { CustomStampBorder, CustomEntry, textColors } } },
            };
        }

        /// <summary>Back to an empty text in the first colours.</summary>
        internal void InitializeDialog()
        {
            if (CustomEntry is not null)
                CustomEntry.Text = string.Empty;
            Apply(0);
        }

        private void Apply(int index)
        {
            if (CustomStampLabel is null || CustomStampBorder is null)
                return;
            CustomStampLabel.TextColor = TextColors[index];
            CustomStampBorder.Stroke = TextColors[index];
            CustomStampBorder.BackgroundColor = Backgrounds[index];
        }
    }

    /// <summary>The desktop custom stamp dialog: the editor, and Create, which raises CustomStampCreated with the stamp's view.</summary>
    internal class CustomStampDialog : ContentView
    {
        private readonly CustomStampDialogLayout layout;
        private readonly Border frame;

        internal CustomStampDialog(SfPdfViewer pdfViewer)
        {
            layout = new CustomStampDialogLayout(this);
            var create = new Button { Text = SfPdfViewerResources.GetLocalizedString("Create"), HorizontalOptions = LayoutOptions.End };
            var cancel = new Button { Text = SfPdfViewerResources.GetLocalizedString("Cancel"), HorizontalOptions = LayoutOptions.End };
            create.Clicked += (_, _) =>
            {
                if (string.IsNullOrWhiteSpace(layout.CustomEntry?.Text))
                    return;
                CustomStampCreated?.Invoke(this, new CustomStampEventArgs(layout.CustomStampBorder!, layout.CustomStampLabel!));
            };
            cancel.Clicked += (_, _) => Close();
            frame = new Border
            {
                BackgroundColor = pdfViewer.PageSizeListViewBackgroundColor,
                StrokeShape = new RoundRectangle { CornerRadius = 12 },
                WidthRequest = 360,
                Content = new VerticalStackLayout
                {
                    Children =
                    {
                        new Label { Text = SfPdfViewerResources.GetLocalizedString("CreateCustomStamp"), FontSize = 18, Margin = new Thickness(16, 16, 16, 0) },
                        layout.BuildStampLayout(),
                        new HorizontalStackLayout { Spacing = 8, HorizontalOptions = LayoutOptions.End, Margin = new Thickness(16), Children = { cancel, create } },
                    },
                },
            };
            Content = frame;
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            ZIndex = 3;
        }

        internal event EventHandler<CustomStampEventArgs>? CustomStampCreated;

        internal bool IsAddedInView { get; set; }

        internal void Close()
        {
            IsVisible = false;
            layout.InitializeDialog();
        }

        internal void SetLiquidGlassEffect(bool isEffectEnabled) => frame.Opacity = isEffectEnabled ? 0.92 : 1;
    }
}
