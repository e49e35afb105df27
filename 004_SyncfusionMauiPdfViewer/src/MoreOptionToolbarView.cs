using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.PdfViewer.Resources;
using Syncfusion.Maui.Toolbar;
#if ANDROID
using Microsoft.Maui.Platform;
#endif

namespace Syncfusion.Maui.PdfViewer
{
	internal class MoreOptionToolbarView : Toolbar
	{
		SfPdfViewer pdfViewer;
		View? iconView;

		string outlineText = SfPdfViewerResources.GetLocalizedString("Outline") ?? "Outline";
		string printText = SfPdfViewerResources.GetLocalizedString("Print") ?? "Print";

		public MoreOptionToolbarView(SfPdfViewer pdfviewer)
		{
			this.pdfViewer = pdfviewer;
			this.Name = "MoreOptionToolbar";
			if (ScrollableToolbar != null)
			{
				ScrollableToolbar.Orientation = ToolbarOrientation.Vertical;
			}

			Dictionary<string, (string, string)> toolbarItems = new()
			{
				{ "Outline",(ToolbarMaterialFontName.Bookmark,outlineText) },
				{ "Print", (ToolbarMaterialFontName.Print,printText) }
			};

			Items = new ToolbarItemCollection(this);
			this.AddItems(toolbarItems);
			if (ScrollableToolbar != null)
			{
				ScrollableToolbar.AutomationId = this.Name;
				ScrollableToolbar.Background = Colors.Transparent;
			}
		}

		internal void DisposeItem()
		{
			if (ScrollableToolbar != null)
			{
				ScrollableToolbar.Tapped -= this.Toolbar_Tapped;
				ScrollableToolbar.ItemTouchInteraction -= this.MoreOption_Touch;
				ScrollableToolbar.ItemLongPressed -= this.MoreOption_LongPressed;
			}
			if (ScrollableToolbar?.Items != null)
			{
				for (int i = 0; i < ScrollableToolbar.Items.Count; i++)
				{
					if (ScrollableToolbar.Items[i] is SfToolbarItem item && item.View != null)
					{
						item.DisposeToolBarItem();
						item.View.Handler?.DisconnectHandler();
						item.View = null;
					}
				}
			}
			ScrollableToolbar?.Items?.Clear();
			ScrollableToolbar?.Children.Clear();
			ScrollableToolbar?.Clear();
			ScrollableToolbar?.Handler?.DisconnectHandler();
			ScrollableToolbar?.Dispose();
			ScrollableToolbar = null;
			if (FixedToolbar?.Items != null)
			{
				for (int i = 0; i < FixedToolbar.Items.Count; i++)
				{
					if (FixedToolbar.Items[i] is SfToolbarItem item && item.View != null)
					{
						item.DisposeToolBarItem();
						item.View.Handler?.DisconnectHandler();
						item.View = null;
					}
				}
			}
			FixedToolbar?.Handler?.DisconnectHandler();
			FixedToolbar?.Items?.Clear();
			FixedToolbar?.Clear();
			FixedToolbar = null;
			if (OverlayToolbar?.Items != null)
			{
				for (int i = 0; i < OverlayToolbar.Items.Count; i++)
				{
					if (OverlayToolbar.Items[i] is SfToolbarItem item && item.View != null)
					{
						item.DisposeToolBarItem();
						item.View.Handler?.DisconnectHandler();
						item.View = null;
					}
				}
			}
			OverlayToolbar?.Handler?.DisconnectHandler();
			OverlayToolbar?.Items?.Clear();
			OverlayToolbar?.Clear();
			OverlayToolbar = null;
			FixedToolbarView = null;
			this.iconView = null;
		}

		internal void AddItems(Dictionary<string, (string iconName, string labelText)> ToolbarIconsItems)
		{
			bool isRTL = pdfViewer != null && pdfViewer.FlowDirection == FlowDirection.RightToLeft;
			foreach (KeyValuePair<string, (string iconName, string labelText)> item in ToolbarIconsItems)
			{
				ToolbarButtonIcon toolbarButtonIcon = new ToolbarButtonIcon(item.Value.iconName, item.Value.labelText, true, ToolbarConstants.MoreOptionToolbarWidth, ToolbarConstants.ToolBarButtonIconLabelWidthRequest);
				if (pdfViewer != null && isRTL)
				{
					if (toolbarButtonIcon.IconLabel != null)
						toolbarButtonIcon.IconLabel.Padding = new Thickness(0, 0, 16, 0);
					if (toolbarButtonIcon.IconNameLabel != null)
						toolbarButtonIcon.IconNameLabel.Padding = new Thickness(0, 0, 12, 0);
				}
				ScrollableToolbar?.Items?.Add(new SfToolbarItem { View = toolbarButtonIcon, Alignment = ToolbarItemAlignment.Left, Name = item.Key });
				string automationId = Name + item.Key;
				toolbarButtonIcon.AutomationId = automationId;
				SemanticProperties.SetDescription(toolbarButtonIcon, automationId);

				var toolItem = new ToolbarItem(toolbarButtonIcon, item.Key);
				Items?.AddExistingItem(toolItem);
			}

			if (ScrollableToolbar != null)
			{
				ScrollableToolbar.Tapped += this.Toolbar_Tapped;
				ScrollableToolbar.ItemTouchInteraction += this.MoreOption_Touch;
				ScrollableToolbar.ItemLongPressed += this.MoreOption_LongPressed;
			}
		}

		private void Toolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
		{
			string? name = e.NewToolbarItem?.Name;
			if (name == null)
				return;
			if (e?.NewToolbarItem?.View != null)
			{
				e.NewToolbarItem.View.SetAccessibility(name); /* WCAG 4.1.2 - Name, Role, Value */
			}
			if (name.Equals("Outline"))
			{
				pdfViewer.AnnotationMode = AnnotationMode.None;
				if (pdfViewer.MoreOptionToolbarLayoutViewMobile!=null)pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
				pdfViewer.IsOutlineViewVisible = !pdfViewer.IsOutlineViewVisible;
			}
			if (name.Equals("Print"))
			{
				pdfViewer.AnnotationMode = AnnotationMode.None;
				if (pdfViewer.MoreOptionToolbarLayoutViewMobile!=null)pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;
				EnableOrDisablePrintButton(false);
				pdfViewer.PrintDocument();
			}
		}

		private void MoreOption_LongPressed(object? sender, ToolbarItemLongPressedEventArgs e)
		{

		}

		private void MoreOption_Touch(object? sender, ToolbarItemTouchInteractionEventArgs e)
		{
			if (iconView != null)
			{
				if (this.iconView is Border border)
				{
					border.Background = Colors.Transparent;
					border.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle() { CornerRadius = 0 };
				}
			}
			iconView = e?.ToolbarItem?.View;
			if (iconView != null && e != null && e.PointerActions == ToolbarItemPointerActions.Pressed)
			{
				if (this.iconView is Border border)
				{
					border.Background = GetPressedColor();
					border.StrokeShape = GetRoundRectangle();
				}
			}
			else
			{
				if (iconView != null)
				{
					if (this.iconView is Border border)
					{
						border.Background = Colors.Transparent;
						border.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle() { CornerRadius = 0 };
					}
				}
			}
		}

		private RoundRectangle GetRoundRectangle()
		{
			return new Microsoft.Maui.Controls.Shapes.RoundRectangle() { CornerRadius = 0 };
		}

		private Brush GetPressedColor()
		{
			return new SolidColorBrush(pdfViewer?.MobileToolbarIconIsPressedColor);
		}

		/// <summary>
		/// Hides or shows the toolbar.
		/// </summary>
		internal override void ChangeVisibility(bool isVisible)
		{
			if (this.ScrollableToolbar != null) this.ScrollableToolbar.IsVisible = isVisible;
			if (pdfViewer?.ToolbarGridView != null)
			{
				if (!isVisible)
				{
					pdfViewer.ToolbarGridView.Children.Remove(this.ScrollableToolbar);
				}
			}
			if (this.pdfViewer?.MoreOptionToolbarLayoutViewMobile != null) this.pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = isVisible;
		}

		internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
		{
			if (ScrollableToolbar?.Items == null) return;

			var items = ScrollableToolbar.Items.OfType<SfToolbarItem>().ToList();

			int leadingCount = items.Count(x => x.Alignment == ToolbarItemAlignment.Left);
			int centerCount = items.Count(x => x.Alignment == ToolbarItemAlignment.Middle);

			var newItem = new SfToolbarItem
			{
				View = toolbarItem.View,
				Name = toolbarItem.Name
			};

			if (i >= 0)
			{
				if (i < leadingCount)
				{
					newItem.Alignment = ToolbarItemAlignment.Left;
					items.Insert(i, newItem);
				}
				else if (i < leadingCount + centerCount)
				{
					newItem.Alignment = ToolbarItemAlignment.Middle;
					items.Insert(i, newItem);
				}
				else
				{
					newItem.Alignment = ToolbarItemAlignment.Right;
					items.Insert(i, newItem);
				}
			}
			else
			{
				newItem.Alignment = ToolbarItemAlignment.Middle;
				items.Add(newItem);
			}

			ScrollableToolbar.Items = new System.Collections.ObjectModel.ObservableCollection<Syncfusion.Maui.Toolbar.BaseToolbarItem>(items);
		}

		internal void EnableOrDisablePrintButton(bool isEnabled)
		{
			var element = ScrollableToolbar?.Items?
		 .OfType<SfToolbarItem>()
		 .FirstOrDefault(i => i.Name == "Print")?.View;

			if (element != null)
			{
				element.IsEnabled = isEnabled;
			}
		}

		internal void SetLiquidGlassEffect(bool enableLiquidGlassEffect)
		{

		}
	}
}
