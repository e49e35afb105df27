using Syncfusion.Maui.Core;
using Syncfusion.Maui.Popup;

namespace Syncfusion.Maui.Toolbar
{
    /// <summary>Shows an item's ToolTipText in a popup beside the item while the pointer rests on it.</summary>
    internal class ToolbarTooltip
    {
        private IToolbarView? toolbar;
        private SfPopup? popup;
        private SfTooltip? tooltip;
        private Label? tooltipView;
        private SfToolbarItem? shownItem;

        internal ToolbarTooltip(IToolbarView toolbar)
        {
            this.toolbar = toolbar;
            tooltipView = ToolbarHelper.InitializeToolTipView(tooltipView!, toolbar);
            tooltip = ToolbarHelper.InitializeTooltip(new SfTooltip(), tooltipView, toolbar);
            popup = ToolbarHelper.InitializePopup(new SfPopup(), tooltip, toolbar);
        }

        /// <summary>Shows the tooltip of the item, or hides the tooltip when the item is null or has no text.</summary>
        internal void UpdatePopup(SfToolbarItem? toolbarItem, bool fromMultiRow)
        {
            if (toolbar == null || popup == null || tooltip == null || tooltipView == null)
                return;
            var itemView = ToolbarHelper.GetView(toolbarItem);
            if (toolbarItem == null || itemView == null || string.IsNullOrEmpty(toolbarItem.ToolTipText))
            {
                Hide();
                return;
            }
            if (toolbarItem == shownItem)
                return;
            var settings = toolbar.ToolTipSettings ?? new ToolbarToolTipSettings();
            tooltip.Position = ToolbarHelper.GetTooltipPosition(toolbar);
            tooltip.Background = settings.Background;
            tooltipView.TextColor = settings.TextStyle.TextColor;
            tooltipView.FontSize = settings.TextStyle.FontSize;
            tooltipView.FontFamily = settings.TextStyle.FontFamily;
            tooltipView.FontAttributes = settings.TextStyle.FontAttributes;
            tooltipView.Text = toolbarItem.ToolTipText;
            ToolbarHelper.ShowTooltip(toolbarItem.ToolTipText, tooltip, popup, itemView, toolbar, fromMultiRow, toolbar.ItemSpacing);
            shownItem = toolbarItem;
        }

        internal void DisposeTooltip()
        {
            Hide();
            popup = null;
            tooltip = null;
            tooltipView = null;
            toolbar = null;
        }

        private void Hide()
        {
            tooltip?.Hide(false);
            if (popup != null)
                popup.IsOpen = false;
            shownItem = null;
        }
    }
}
