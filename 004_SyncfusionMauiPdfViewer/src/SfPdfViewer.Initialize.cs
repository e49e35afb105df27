using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.ListView.Helpers;
using Syncfusion.Maui.Toolbar;

namespace Syncfusion.Maui.PdfViewer
{
	public partial class SfPdfViewer
	{
		#region Private Methods
		/// <summary>
		/// Initializes the component and sets up event handlers and platform-specific settings.
		/// </summary>
		[RequiresUnreferencedCode("The InitializeComponent method is not trim compatible")]
		private void InitializeComponent()
		{
			// 1. Apply theme and layout
			ApplyDynamicStyles();
			BackgroundColor = ControlBackgroundColor;

			// 2. Initialize core scrollview
			AddScrollView();

			// 3. Set zoom factor
			AnnotationConstants.ZoomFactor = ZoomFactor;

			// 4. Register core event handlers
			PropertyChanged += OnPdfViewerPropertyChanged;
			SizeChanged += SfPdfViewer_SizeChanged;
			m_keyboardGestureManager = new KeyboardGestureManager(this);

			// 5. Initialize toolbar grid and layout
			ToolbarGridView = new Microsoft.Maui.Controls.Grid();
			ToolbarGridView.RowDefinitions.Add(new Microsoft.Maui.Controls.RowDefinition { Height = new Microsoft.Maui.GridLength(56) });
			ToolbarGridView.RowDefinitions.Add(new Microsoft.Maui.Controls.RowDefinition { Height = new Microsoft.Maui.GridLength(0) });
			ToolbarGridView.RowDefinitions.Add(new Microsoft.Maui.Controls.RowDefinition { Height = new Microsoft.Maui.GridLength(1, Microsoft.Maui.GridUnitType.Star) });

			// 6. Initialize toolbars (platform-specific)
			if (DeviceInfo.Current.Platform == DevicePlatform.Android || DeviceInfo.Current.Platform == DevicePlatform.iOS)
				InitializeMobileToolbarLayout();
			else
				InitializeDesktopToolbarLayout();
			InitializeAnnotationToolbarViewDesktop();

			// 7. Initialize loading indicator and commands
			AddLoadingIndicator();
			InitializeCommands();

			// 8. Register settings event handlers
			AnnotationSettings.Ink.PropertyChanged += InkSettings_PropertyChanged;
			AnnotationSettings.InkEraser.PropertyChanged += InkEraserSettings_PropertyChanged;

			// 9. Create toast message
			CreateToast();
		}

		/// <summary>
		/// On resize the stamp lists are capped at two thirds of the viewer height, e.g. a
		/// 900-pixel viewer allows at most 600.
		/// </summary>
		private void SfPdfViewer_SizeChanged(object sender, EventArgs e)
		{
			if (CustomStampListView is not null && CustomStampListView.IsVisible)
			{
				// The custom list shrinks only when its requested height or its rendered content
				// is at least the cap, so a shorter list keeps its own height.
				if (CustomStampListView.HeightRequest >= Bounds.Height / 1.5
					|| ((CustomStampListView?.Content as Syncfusion.Maui.ListView.SfListView)?.GetVisualContainer().Bounds.Height) > Bounds.Height / 1.5)
				{
					CustomStampListView.HeightRequest = Bounds.Height / 1.5;
				}
			}
			if (StandardStampListView is not null && StandardStampListView.IsVisible)
			{
				// The standard stamp list always takes the full cap while it is visible, whatever
				// its content height.
				StandardStampListView.HeightRequest = Bounds.Height / 1.5;
			}
			// Redaction overlays are resized only when they exist, using the viewer's current
			// bounds.
			if (RedactionOverlay is not null)
			{
				UpdateRedactionOverlay(Bounds.Width, Bounds.Height);
			}
			if (RedactionPageDialogOverlay is not null) UpdateRedactionPageDialogOverlay(Bounds.Width, Bounds.Height);
		}

		/// <summary>
		/// Applies dynamic styles to the PDF viewer component.
		/// </summary>
		private void ApplyDynamicStyles()
		{
			// Theme resources must be loaded before anything reads ControlBackgroundColor or the
			// tooltip and border colours.
			Themes.ThemeElement.InitializeThemeResources(this, "SfPdfViewerTheme");
		}


		/// <summary>
		/// Initializes the Desktop toolbar layout and components.
		/// </summary>
		private void InitializeDesktopToolbarLayout()
		{
			PrimaryToolbarGridViewDesktop = new Microsoft.Maui.Controls.Grid();
			// Tooltip settings are created before the toolbar, which may read them while it builds
			// its items.
			InitializeTooltip();

			TopToolbarDesktop = new PrimaryToolbarViewDesktop(this);
			Toolbars?.Add(TopToolbarDesktop);
			// Row 0 of the toolbar grid is the fixed 56-pixel primary toolbar row.
			Grid.SetRow(PrimaryToolbarGridViewDesktop, 0);
			TopToolbarDesktop.IsAddedInView = true;
			// A 1-pixel line at the bottom of the toolbar row, with ZIndex 1 so it is drawn above
			// the toolbar.
			BoxView borderLine1 = new BoxView()
			{
				HeightRequest = 1,
				BackgroundColor = ToolbarBorderColor,
				VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.End,
				ZIndex = 1
			};

			PrimaryToolbarGridViewDesktop.Children.Add(TopToolbarDesktop.ScrollableToolbar);
			PrimaryToolbarGridViewDesktop.Children.Add(borderLine1);
			ToolbarGridView?.Children.Add(PrimaryToolbarGridViewDesktop);
			InitializePageArea();
			CreateFileOperationListView();
		}

		/// <summary>
		/// Initializes the mobile layout: the top toolbar in row 0 and the page area below it.
		/// </summary>
		private void InitializeMobileToolbarLayout()
		{
			InitializeTooltip();
			TopToolbarMobile = new TopToolbarView(this);
			Toolbars?.Add(TopToolbarMobile);
			TopToolbarGridViewMobile = new Microsoft.Maui.Controls.Grid();
			Grid.SetRow(TopToolbarGridViewMobile, 0);
			TopToolbarGridViewMobile.Children.Add(TopToolbarMobile.ScrollableToolbar);
			ToolbarGridView?.Children.Add(TopToolbarGridViewMobile);
			InitializePageArea();
		}

		/// <summary>
		/// Puts the page area in row 2 of the toolbar grid and the grid in the viewer.
		/// </summary>
		private void InitializePageArea()
		{
			ScrollViewGridDesktop = new ScrollableViewContainer();
			// Row 2 is the star-sized row, so the page area takes whatever height the toolbar rows
			// leave.
			Grid.SetRow(ScrollViewGridDesktop, 2);
			if (ScrollView != null) ScrollViewGridDesktop.Children.Add(ScrollView);
			ToolbarGridView?.Children.Add(ScrollViewGridDesktop);
			// The toolbar grid is added to the viewer only after both rows are filled, so the
			// viewer's one child already holds the full layout.
			if (ToolbarGridView != null) Children.Add(ToolbarGridView);
		}

		/// <summary>
		/// Initializes the tooltip.
		/// </summary>
		internal void InitializeTooltip()
		{

			TooltipSettings = new ToolbarToolTipSettings()
			{
				Background = TooltipBackground,
				TextStyle = new ToolbarTextStyle()
				{
					TextColor = TooltipTextColor,
					FontSize = TooltipTextSize
				}
			};
		}

		/// <summary>
		/// Hides or shows the specified toolbar and adds it to the specified container.
		/// </summary>
		internal void RenderToolbarView(Toolbar pdfViewerToolbar, bool IsVisible)
		{
			// Nothing changes when the requested toolbar is already showing or toolbars are turned
			// off.
			if ((pdfViewerToolbar is not null && pdfViewerToolbar.IsVisible) || !ShowToolbars)
			{
				return;
			}
			else
			{
				// Only one secondary toolbar is shown at a time, so the one shown last is hidden
				// first.
				if (previousToolbar is not null)
				{
					previousToolbar.IsVisible = false;
				}
				// A toolbar is added to the secondary grid only once; IsAddedInView marks that,
				// and later calls only change its visibility.
				if (pdfViewerToolbar != null && SecondaryToolbarGridViewDesktop != null && AnnotationsToolbarViewDesktop != null
					&& RedactionToolbarViewDesktop != null && !pdfViewerToolbar.IsAddedInView)
				{
					pdfViewerToolbar.IsAddedInView = true;

					// Ensure toolbar containers are visible
					EnsureSecondaryToolbarVisible();

					SecondaryToolbarGridViewDesktop.Children.Add(pdfViewerToolbar.ScrollableToolbar);
				}
				else if (pdfViewerToolbar != null && SecondaryToolbarGridViewDesktop != null && AnnotationsToolbarViewDesktop != null && RedactionToolbarViewDesktop != null)
				{
					// Ensure toolbar containers are visible
					EnsureSecondaryToolbarVisible();

					if (pdfViewerToolbar.ScrollableToolbar is not null) pdfViewerToolbar.ScrollableToolbar.IsVisible = IsVisible;
				}

				// Stamps show the colour picker and its separator; any selected annotation shows
				// Delete, and with no selection Delete is hidden.
				if (SelectedAnnotation is not null)
				{
					if (SelectedAnnotation is StampAnnotation)
					{
						var dividerView = pdfViewerToolbar?.ScrollableToolbar?.Items?
							.OfType<SfToolbarItem>()
							.FirstOrDefault(i => i.Name == "ColorPickerSeparator")?.View;
						if (dividerView is not null)
						{
							dividerView.IsVisible = true;
						}
						if (AnnotationsToolbarViewDesktop is not null)
						{
							var colorPickerItem = pdfViewerToolbar?.ScrollableToolbar?.Items?
							.OfType<SfToolbarItem>()
							.FirstOrDefault(i => i.Name.Equals(AnnotationsToolbarViewDesktop.ColorPickerText))?.View;
							if (colorPickerItem is not null)
							{
								colorPickerItem.IsVisible = true;
							}
						}
					}
					if (AnnotationsToolbarViewDesktop is not null)
					{
						var DeleteToolItem = pdfViewerToolbar?.ScrollableToolbar?.Items?
						.OfType<SfToolbarItem>()
						.FirstOrDefault(i => i.Name.Equals(AnnotationsToolbarViewDesktop.DeleteText))?.View;
						if (DeleteToolItem is not null)
						{
							DeleteToolItem.IsVisible = true;
						}
					}
				}
				else
				{
					if (AnnotationsToolbarViewDesktop is not null)
					{
						var DeleteToolItem = pdfViewerToolbar?.ScrollableToolbar?.Items?
						.OfType<SfToolbarItem>()
						.FirstOrDefault(i => i.Name == AnnotationsToolbarViewDesktop.DeleteText)?.View;
						if (DeleteToolItem is not null)
						{
							DeleteToolItem.IsVisible = false;
						}
					}
				}
				// Toolbars with an overlay toolbar are never remembered as previousToolbar, so the
				// next call does not hide them.
				if (pdfViewerToolbar?.OverlayToolbar is not null)
				{
					return;
				}
				else if (pdfViewerToolbar?.ScrollableToolbar is not null)
				{
					previousToolbar = pdfViewerToolbar?.ScrollableToolbar;
				}
			}
		}

		private void PdfViewerToolbarIsVisible(Toolbar pdfViewerToolbar, bool isVisible)
		{
			if (pdfViewerToolbar is not null && pdfViewerToolbar.OverlayToolbar is not null && pdfViewerToolbar.OverlayToolbar.BackIcon is not null)
			{
				pdfViewerToolbar.OverlayToolbar.IsVisible = isVisible;
				pdfViewerToolbar.OverlayToolbar.BackIcon.IsVisible = isVisible;
			}
		}

		/// <summary>
		/// Ensures that the secondary toolbar containers are visible.
		/// </summary>
		private void EnsureSecondaryToolbarVisible()
		{
			// Make sure the grid container is visible
			if (SecondaryToolbarGridViewDesktop != null && !SecondaryToolbarGridViewDesktop.IsVisible)
			{
				SecondaryToolbarGridViewDesktop.IsVisible = true;
			}

			// Make sure the annotations toolbar scrollable view is visible
			if (AnnotationsToolbarViewDesktop?.ScrollableToolbar != null && !AnnotationsToolbarViewDesktop.ScrollableToolbar.IsVisible)
			{
				AnnotationsToolbarViewDesktop.ScrollableToolbar.IsVisible = true;
			}

			// Make sure the redaction toolbar scrollable view is visible
			if (RedactionToolbarViewDesktop?.ScrollableToolbar != null && !RedactionToolbarViewDesktop.ScrollableToolbar.IsVisible
				&& (AnnotationsToolbarViewDesktop?.ScrollableToolbar != null && !AnnotationsToolbarViewDesktop.ScrollableToolbar.IsVisible))
			{
				RedactionToolbarViewDesktop.ScrollableToolbar.IsVisible = true;
			}

			// Restore the grid row height if it was collapsed
			if (ToolbarGridView?.RowDefinitions?.Count > 1 && ToolbarGridView.RowDefinitions[1].Height.Value == 0)
			{
				ToolbarGridView.RowDefinitions[1].Height = new GridLength(56);
			}
		}

		/// <summary>
		/// Hides the shape overlay toolbar by setting its visibility to corresponding toolbar.
		/// </summary>
		internal void HideShapeOverLayToolbar()
		{
		}

		/// <summary>
		/// Hides the text markup overlay toolbar.
		/// </summary>
		internal void HideTextMarkupOverlayToolbar()
		{
		}

		#endregion
	}
}
