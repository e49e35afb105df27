using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.PdfViewer.Resources;
using Syncfusion.Maui.Themes;

namespace Syncfusion.Maui.PdfViewer
{
	internal class MatchCaseToolbar : CustomStackLayout, IThemeElement
	{
		private SfCheckBox matchCaseCheckBox;
		/// <summary>
		/// The default colour is used until a theme resource is applied.
		/// </summary>
		private static readonly BindableProperty MatchcaseLabelTextColorProperty = BindableProperty.Create("MatchcaseLabelTextColor", typeof(Color), typeof(StampListView), Color.FromArgb("#49454F"), BindingMode.OneWay);

		private static readonly BindableProperty MatchcaseToolbarBackgroundColorProperty = BindableProperty.Create("MatchcaseToolbarBackgroundColor", typeof(Color), typeof(StampListView), Color.FromArgb("#EEE8F4"), BindingMode.OneWay);

		private static readonly BindableProperty MatchcaseLabelCheckBoxNormalColorProperty = BindableProperty.Create("MatchcaseLabelCheckBoxNormalColor", typeof(Color), typeof(StampListView), Color.FromArgb("#302D38"), BindingMode.OneWay);

		private static readonly BindableProperty MatchcaseLabelCheckboxIsCheckedColorProperty = BindableProperty.Create("MatchcaseLabelCheckboxIsCheckedColor", typeof(Color), typeof(StampListView), Color.FromArgb("#302D38"), BindingMode.OneWay);

		/// <summary>
		/// Falls back to the English text when no localized string is found.
		/// </summary>
		string matchcaseText = SfPdfViewerResources.GetLocalizedString("MatchCase") ?? "Match Case";
		#region Constructor

		public MatchCaseToolbar(SfPdfViewer pdfviewer)
		{
			// Theme resources are initialized before the label is built, because the label reads
			// MatchcaseLabelTextColor once when it is created.
			ApplyDynamicStyles(); // Set the theme color according to theme selector.
			// The checkbox binding below resolves against this context, so it is assigned before
			// the binding is created.
			BindingContext = pdfviewer.SearchToolbarViewMobile;

			matchCaseCheckBox = new SfCheckBox() { HeightRequest = 40, WidthRequest = 40, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(8, 8, 4, 8) };
			matchCaseCheckBox.AutomationId = "SearchToolbarMatchCase";
			SemanticProperties.SetDescription(matchCaseCheckBox, "SearchToolbarMatchCase");
			// The two-way binding lets the checkbox and SearchToolbar.IsMatchCase each update the
			// other, with the view model coming from the BindingContext set above.
			matchCaseCheckBox.SetBinding(SfCheckBox.IsCheckedProperty, BindingHelper.CreateBinding<SearchToolbar, bool>("IsMatchCase", (s) => s.IsMatchCase, (s, t) => s.IsMatchCase = t, BindingMode.TwoWay));


			Label matchCaseLabel = new Label()
			{
				Text = matchcaseText,
				FontAutoScalingEnabled = false,
				Margin = new Thickness(0, 16, 16, 15),
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				HeightRequest = 25,
				FontSize = 16,
				FontFamily = "MauiMaterialAssets",
				MaximumWidthRequest = 312,
				LineBreakMode = LineBreakMode.TailTruncation,
				TextColor = MatchcaseLabelTextColor // Set the text color according to theme selector.
			};

			double appliedWidth = 0;
			matchCaseLabel.SizeChanged += (sender, e) =>
			{  // Calculate the width using the Width and Margin values.
				// Sums the label and checkbox widths plus their horizontal margins, e.g. 100 + 0 +
				// 16 + 40 + 8 + 4 = 168.
				var width = matchCaseLabel.Width + matchCaseLabel.Margin.Left + matchCaseLabel.Margin.Right + matchCaseCheckBox.Width + matchCaseCheckBox.Margin.Left + matchCaseCheckBox.Margin.Right;
				// The mobile match-case layout may not exist yet, so the margin is only adjusted
				// when it is present.
				if (pdfviewer.MatchCaseToolbarLayoutMobile != null)
				{
					var margin = pdfviewer.MatchCaseToolbarLayoutMobile.Margin;
					// Replaces the previously subtracted width with the current combined width,
					// so the left offset always equals the latest width.
					pdfviewer.MatchCaseToolbarLayoutMobile.Margin = new Thickness((margin.Left + appliedWidth - width), margin.Top, margin.Right, margin.Bottom);
					appliedWidth = width;
				}
			};

			HeightRequest = 56;
			// Like the label colour, the background is read once here; OnLiquidGlassEffectChanged
			// is the other place in this class that sets it.
			Background = MatchcaseToolbarBackgroundColor; // Set the color according to theme selector.
			Orientation = StackOrientation.Horizontal;
			Children.Add(matchCaseCheckBox);
			Children.Add(matchCaseLabel);
		}

		#endregion
		#region Properties

		internal Color MatchcaseLabelTextColor
		{
			get { return (Color)GetValue(MatchcaseLabelTextColorProperty); }
			set { SetValue(MatchcaseLabelTextColorProperty, value); }
		}

		internal Color MatchcaseToolbarBackgroundColor
		{
			get { return (Color)GetValue(MatchcaseToolbarBackgroundColorProperty); }
			set { SetValue(MatchcaseToolbarBackgroundColorProperty, value); }
		}

		internal Color MatchcaseLabelCheckBoxNormalColor
		{
			get { return (Color)GetValue(MatchcaseLabelCheckBoxNormalColorProperty); }
			set { SetValue(MatchcaseLabelCheckBoxNormalColorProperty, value); }
		}

		internal Color MatchcaseLabelCheckboxIsCheckedColor
		{
			get { return (Color)GetValue(MatchcaseLabelCheckboxIsCheckedColorProperty); }
			set { SetValue(MatchcaseLabelCheckboxIsCheckedColorProperty, value); }
		}

		#endregion

		#region Methods

		/// <summary>
		/// When the effect is enabled, the toolbar becomes transparent and the checkbox uses the
		/// liquid glass checked colour; when disabled, the themed background and a fixed checked
		/// colour are restored.
		/// </summary>
		private void OnLiquidGlassEffectChanged(System.Object? sender, bool enabled)
		{
			if (enabled)
			{
				// Making color transparent when liquid glass effect is true
				Background = Colors.Transparent;
				matchCaseCheckBox.CheckedColor = LiquidGlassConstants.CheckBoxCheckedColor;
			}
			else
			{
				Background = MatchcaseToolbarBackgroundColor;
				matchCaseCheckBox.CheckedColor = Color.FromArgb("#6750A4");
			}
		}

		/// <summary>
		/// Method to set the theme for Toolbar
		/// </summary>
		private void ApplyDynamicStyles()
		{
			this.InitializeThemeResources("SfPdfViewerTheme");
		}

		/// <summary>
		/// This method handles the theme changes
		/// </summary>
		/// <param name="oldTheme">The old theme name as string</param>
		/// <param name="newTheme">The new theme name as string</param>
		public void OnControlThemeChanged(string? oldTheme, string? newTheme)
		{
			// Binding MatchcaseLabelTextColor with theme based dynamic resource
			SetDynamicResource(MatchcaseLabelTextColorProperty, "SfPdfViewerMatchcaseLabelTextColor");
			// Binding MatchcaseToolbarBackgroundColor with theme based dynamic resource
			SetDynamicResource(MatchcaseToolbarBackgroundColorProperty, "SfPdfViewerMatchcaseToolbarBackgroundColor");
			// Binding MatchcaseLabelCheckBoxNormalColor with theme based dynamic resource
			SetDynamicResource(MatchcaseLabelCheckBoxNormalColorProperty, "SfPdfViewerMatchcaseLabelCheckBoxNormalColor");

			// Binding MatchcaseLabelCheckboxIsCheckedColor with theme based dynamic resource
			SetDynamicResource(MatchcaseLabelCheckboxIsCheckedColorProperty, "SfPdfViewerMatchcaseLabelCheckboxIsCheckedColor");
		}

		public void OnCommonThemeChanged(string? oldTheme, string? newTheme)
		{
		}

		internal void SetLiquidGlassEffect(bool enableLiquidGlassEffect)
		{
		}

		#endregion
	}
}
