namespace Syncfusion.Maui.Toolbar
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using Microsoft.Maui;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Graphics;
    using Syncfusion.Maui.Core;
    using Syncfusion.Maui.Core.Internals;
    using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;
    using PointerActions = Syncfusion.Maui.Core.Internals.PointerActions;

    /// <summary>
    /// Represents the customizable toolbar view.
    /// </summary>
    /// <remarks>
    /// This class serves as the base class for toolbars, providing an overlay mechanism,
    /// where the child view's width matches the toolbar's width.
    /// Supported Toolbar children are
    /// <list type = "bullet">
    /// <item><see cref="Syncfusion.Maui.Toolbar.SfToolbarLayout"/></item>
    /// <item><see cref="Syncfusion.Maui.Core.Internals.SfInteractiveScrollView"/></item>
    /// <item><see cref="Syncfusion.Maui.Toolbar.SfOverlayToolbar"/></item>
    /// </list>
    /// </remarks>
    public abstract class ToolBarBase : SfView, IToolbarView, ITouchListener
    {
        /// <summary>
        /// Allows to set padding to the height of the toolbar.
        /// </summary>
        internal double DefaultPadding { get; set; } = 20;

        /// <summary>
        /// This fixed size is used both when measuring and when arranging the back icon and the
        /// content next to it.
        /// </summary>
        private const double BackButtonSize = 56;

        internal List<SfToolbarItem> SelectedToolbarItem { get; set; } = new List<SfToolbarItem>();

        internal SfToolbarItem? PreviousSelectedItem { get; set; }

        /// <summary>
        /// Holds the back icon view.
        /// </summary>
        internal View? BackIcon { get; set; }

        /// <summary>
        /// Gets or sets the toolbar layout.
        /// </summary>
        internal SfToolbarLayout? ToolbarLayout { get; set; }

        /// <summary>
        ///  Holds the leading toolbar view.
        /// </summary>
        internal ObservableCollection<BaseToolbarItem>? LeadingItems { get; set; }

        /// <summary>
        ///  Holds the trailing toolbar items.
        /// </summary>
        internal ObservableCollection<BaseToolbarItem>? TrailingItems { get; set; }

        /// <summary>
        /// Center alignment view.
        /// </summary>
        internal ObservableCollection<BaseToolbarItem>? CenterItems { get; set; }

        // Toolbar is added the scrollview to default view toolbar view (to reduce the view inflation).
        internal SfInteractiveScrollView? ScrollView { get; set; }

        /// <summary>
        /// The internalSelectedItems depend on the normal SelectedItems
        /// it used to make the selected items in the tool bar view single time initialization.
        /// </summary>
        internal readonly ObservableCollection<SfToolbarItem> InternalSelectedItems;

        /// <summary>
        /// Occurs when the user taps the ToolbarItem.
        /// </summary>
        /// <remarks>
        /// This is event call before the ToolbarItem raising TapCommand.
        /// This event is triggered when the user taps the ToolbarItem.
        /// The ToolbarTapped event provides the newly tapped and the previously tapped ToolbarItem.
        /// </remarks>
        public event EventHandler<ToolbarTappedEventArgs>? Tapped;

        /// <summary>
        ///  Occurs when the selected items has changed.
        /// </summary>
        public event EventHandler<ToolbarSelectionChangedEventArgs>? SelectionChanged;

        /// <summary>
        ///  Occurs when the ToolbarItem is touched.
        /// </summary>
        public event EventHandler<ToolbarItemTouchInteractionEventArgs>? ItemTouchInteraction;

        /// <summary>
        /// Occurs when the ToolbarItem is long pressed.
        /// </summary>
        public event EventHandler<ToolbarItemLongPressedEventArgs>? ItemLongPressed;

        internal event EventHandler<ToolbarPropertyChangedEventArgs>? ToolbarPropertyChanged;

        internal event EventHandler<ScrollChangedEventArgs>? ScrollChanged;

        /// <summary>
        /// Identifies the <see cref="ItemsProperty"/>.
        /// </summary>
        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create(nameof(Items), typeof(IList<BaseToolbarItem>), typeof(ToolBarBase), default(IList<BaseToolbarItem>), propertyChanged: OnItemsChanged,
                                    defaultValueCreator: bindable => new ObservableCollection<BaseToolbarItem>());

        /// <summary>
        /// Identifies the <see cref="ItemSpacingProperty"/>.
        /// </summary>
        public static readonly BindableProperty ItemSpacingProperty =
            BindableProperty.Create(nameof(ItemSpacing), typeof(double), typeof(ToolBarBase),
                                    defaultValueCreator: bindable => 16.0, propertyChanged: OnItemSpacingChanged);

        /// <summary>
        /// Identifies the <see cref="ToolTipSettingsProperty"/>.
        /// </summary>
        public static readonly BindableProperty ToolTipSettingsProperty =
            BindableProperty.Create(nameof(ToolTipSettings), typeof(ToolbarToolTipSettings), typeof(ToolBarBase), defaultValueCreator: bindable => new ToolbarToolTipSettings(), propertyChanged: OnToolTipSettingsChanged);

        /// <summary>
        /// Identifies the <see cref="TappedCommand"/> bindable property.
        /// </summary>
        public static readonly BindableProperty TappedCommandProperty =
            BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(ToolBarBase));

        /// <summary>
        /// Identifies the <see cref="SelectionChangedCommand"/> bindable property.
        /// </summary>
        public static readonly BindableProperty SelectionChangedCommandProperty =
            BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(ToolBarBase));

        /// <summary>
        /// Identifies the <see cref="ItemTouchInteractionCommand"/> bindable property.
        /// </summary>
        public static readonly BindableProperty ItemTouchInteractionCommandProperty =
            BindableProperty.Create(nameof(ItemTouchInteractionCommand), typeof(ICommand), typeof(ToolBarBase));

        /// <summary>
        /// Identifies the <see cref="ItemLongPressedCommand"/> bindable property.
        /// </summary>
        public static readonly BindableProperty ItemLongPressedCommandProperty =
            BindableProperty.Create(nameof(ItemLongPressedCommand), typeof(ICommand), typeof(ToolBarBase));

        /// <summary>
        /// Identifies the <see cref="SelectionModeProperty"/>.
        /// </summary>
        public static readonly BindableProperty SelectionModeProperty =
            BindableProperty.Create(nameof(SelectionMode), typeof(ToolbarSelectionMode), typeof(ToolBarBase), defaultValue: ToolbarSelectionMode.Single, propertyChanged: OnSelectionModePropertyChanged);

        /// <summary>
        /// Identifies the <see cref="DividedLineStrokeThicknessProperty"/>.
        /// </summary>
        public static readonly BindableProperty DividedLineStrokeThicknessProperty =
            BindableProperty.Create(nameof(DividedLineStrokeThickness), typeof(double), typeof(ToolBarBase), defaultValue: 1.0, propertyChanged: OnDividedLineStrokeThicknessChanged);

        /// <summary>
        /// Identifies the <see cref="DividedLineStrokeProperty"/>.
        /// </summary>
        public static readonly BindableProperty DividedLineStrokeProperty =
            BindableProperty.Create(nameof(DividedLineStroke), typeof(Color), typeof(ToolBarBase),
                                    defaultValueCreator: bindable => Color.FromRgba("#CAC4D0"), propertyChanged: OnDividedLineStrokeChanged);

        /// <summary>
        /// Identifies the <see cref="SelectionCornerRadiusProperty"/>.
        /// </summary>
        public static readonly BindableProperty SelectionCornerRadiusProperty =
            BindableProperty.Create(nameof(SelectionCornerRadius), typeof(double), typeof(ToolBarBase), 4.0, propertyChanged: OnSelectionCornerRadiusChanged);

        /// <summary>
        /// Identifies the <see cref="SelectedItemsProperty"/>.
        /// </summary>
        public static readonly BindableProperty SelectedItemsProperty =
            BindableProperty.Create(nameof(SelectedItems), typeof(ObservableCollection<SfToolbarItem>), typeof(ToolBarBase), default(ObservableCollection<SfToolbarItem>), propertyChanged: OnSelectedItemsChanged, defaultValueCreator: bindable => new ObservableCollection<SfToolbarItem>());

        /// <summary>
        /// Identifies the <see cref="SelectedItemProperty"/>.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(SfToolbarItem), typeof(ToolBarBase), propertyChanged: OnSelectedItemChanged);

        /// <summary>
        /// Gets or sets the items to be displayed for this toolbar.
        /// The default value is an empty collection.
        /// </summary>
        /// <value>
        /// The item can be derived from the following classes:
        /// <list type="bullet">
        /// <item><see cref="ToolbarControlItem"/></item>
        /// </list>
        /// </value>
        /// <remarks>
        /// This property allows the user to pass items to be displayed for the toolbar.
        /// </remarks>
        /// <example>
        /// 
        /// Set the items to display for toolbar.
        /// 
        /// <code lang="C#">
        /// toolbar.Items = new IList&lt; BaseToolbarItem&gt;()
        /// {
        /// 	new ToolbarControlItem()
        ///    {
        ///    	Icon = toolbarResources["back"],
        ///		Label = "Back",
        ///     Alignment = ToolbarItemAlignment.FlexStart
        ///    },
        ///    };
        ///    return toolbar;
        /// }
        /// 
        /// </code>
        /// </example>
        public IList<BaseToolbarItem> Items
        {
            get { return (IList<BaseToolbarItem>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the item spacing. When <see cref="OverflowMode"/> is <see cref="ToolbarItemOverflowMode.None"/>,
        /// the ItemSpacing is ignored.
        /// The default value is 16.
        /// </summary>
        /// <value>A double value that defines item spacing. The default value is 16. </value>
        /// <remarks>
        /// The ItemSpacing property is used to control the spacing between the items in the toolbar.
        /// </remarks>
        /// <example>
        /// <code lang="XAML">
        /// <![CDATA[
        /// <tbar:SfToolbar x:Name = "toolbar" ItemSpacing="30">
        /// </tbar:SfToolbar>
        /// ]]>
        /// </code>
        /// </example>
        /// <example>
        /// <code lang="C#">
        ///
        ///  toolbar.ItemSpacing = 30;
        ///
        /// </code>
        /// </example>
        public double ItemSpacing
        {
            get { return (double)GetValue(ItemSpacingProperty); }
            set { SetValue(ItemSpacingProperty, value); }
        }

        /// <summary>
        /// Gets or sets the toolbar's tool tip settings.
        /// </summary>
        /// <value>
        /// The item can be derived from the following class:
        /// <list type="bullet">
        /// <item><see cref="ToolbarToolTipSettings"/> </item>
        /// </list>
        /// </value>
        /// <remarks>
        /// The tool tip can be used to show the info about the <see cref="SfToolbarItem"/> when the mouse pointer pause above it.
        /// </remarks>        
        public ToolbarToolTipSettings ToolTipSettings
        {
            get { return (ToolbarToolTipSettings)GetValue(ToolTipSettingsProperty); }
            set { SetValue(ToolTipSettingsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the ToolbarItem tap command.
        /// </summary>
        /// <value>Specifies an ICommand value that represent the ToolbarItem when its clicked, touched or tapped </value>
        /// <example>
        /// <code lang="XAML">
        /// <![CDATA[
        /// <tbar:SfToolbar x:Name = "toolbar"
        ///   TappedCommand="{Binding ItemTappedCommand}">
        /// </tbar:SfToolbar>
        /// ]]>
        /// </code>
        /// <code lang="C#">
        ///
        ///   toolbar.TappedCommand = ViewModel.ItemTappedCommand;
        ///
        /// </code>
        /// </example>
        public ICommand TappedCommand
        {
            get { return (ICommand)GetValue(TappedCommandProperty); }
            set { SetValue(TappedCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selection behavior of the items. The default value of SelectionMode is ToolbarSelectionMode.Single.
        /// </summary>
        /// <value> Specifies a <see cref="ToolbarSelectionMode"/> that defines the selection mode of the toolbar items.</value>
        /// <example>
        ///
        /// 	 Supporting selection mode single or multi-selection.
        ///
        /// 	<code lang="XAML">
        /// 
        /// 		<tbar:SfToolbar SelectionMode="Multiple">
        /// 		</tbar:SfToolbar>
        ///		
        ///	</code>
        ///
        /// </example>

        public ToolbarSelectionMode SelectionMode
        {
            get { return (ToolbarSelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DividedLineStroke, used to stroke the divided line in the toolbar. The default value of DividedLineStroke is #cac4d0.
        /// </summary>
        /// <value> Specifies a <see cref="Color"/> that defines stroke of the divided lines.</value>
        /// <example>
        ///
        /// 	 <code lang="XAML">
        /// 
        /// 		<tbar:SfToolbar DividedLineStroke="Red">
        /// 		</tbar:SfToolbar>
        ///		
        ///	</code>
        ///
        /// </example>
        public Color DividedLineStroke
        {
            get { return (Color)GetValue(DividedLineStrokeProperty); }
            set { SetValue(DividedLineStrokeProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that controls the divider line stroke thickness of the ToolBar. The default value is 1.
        /// </summary>
        /// <value>Specifies a <see cref="double"/> that defines the divided line stroke thickness of the toolbar items.</value>
        /// <example>
        ///
        /// 	 <code lang="XAML">
        /// 
        /// 		<tbar:SfToolbar DividedLineStrokeThickness="3">
        /// 		</tbar:SfToolbar>
        ///		
        ///	</code>
        ///
        /// </example>
        public double DividedLineStrokeThickness
        {
            get { return (double)GetValue(DividedLineStrokeThicknessProperty); }
            set { SetValue(DividedLineStrokeThicknessProperty, value); }
        }

        /// <summary>
        /// Gets or sets the SelectionCornerRadius, used to fill the selection in the toolbar. The default value is 4.
        /// </summary>
        /// <value> Specifies a double that defines the corner radius for the SegmentSelectionBrush of the toolbar items.</value>
        /// <example>
        ///
        /// 	 <code lang="XAML">
        /// 
        /// 		<tbar:SfToolbar SelectionCornerRadius="10">
        /// 		</tbar:SfToolbar>
        ///		
        ///	</code>
        ///
        /// </example>
        public double SelectionCornerRadius
        {
            get { return (double)GetValue(SelectionCornerRadiusProperty); }
            set { SetValue(SelectionCornerRadiusProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selected items.
        /// </summary>
        /// <value>
        /// Specifies an ObservableCollection of toolbar items that defines the selected items present in the toolbar items.
        /// </value>
        /// 
        /// <example>
        ///
        /// 	 Supporting selected items.
        ///
        ///		Note: Selected property also supported.
        ///
        /// 	<code lang="XAML">
        /// 
        /// 		<tbar:SfToolbar SelectedItems="{Binding SelectedItems, Mode=TwoWay}">
        /// 		</tbar:SfToolbar>
        ///		
        ///	</code>
        /// </example>

        public ObservableCollection<SfToolbarItem> SelectedItems
        {
            get { return (ObservableCollection<SfToolbarItem>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>
        /// Specifies an <see cref="SfToolbarItem" /> that defines the selected item present in the toolbar items.
        /// </value>
        public SfToolbarItem? SelectedItem
        {
            get { return (SfToolbarItem?)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command for <see cref="ItemTouchInteraction "/>event.
        /// </summary>
        /// <value>A <see cref="ICommand"/> objects that describes the resource associated to this <see cref="ItemTouchInteraction "/>.</value>
        /// <example>
        /// The following code example illustrates the use of the ItemTouchInteractionCommand.
        /// <code lang="XAML">
        /// <![CDATA[
        /// <tbar:SfToolbar ItemTouchInteractionCommand="{Binding TouchCommand}" >
        /// </tbar:SfToolbar>
        /// ]]>
        /// </code>
        /// <code lang="C#">
        ///   toolbar.ItemTouchInteractionCommand = ViewModel.TouchCommand;
        /// </code>
        /// </example>
        public ICommand ItemTouchInteractionCommand
        {
            get { return (ICommand)GetValue(ItemTouchInteractionCommandProperty); }
            set { SetValue(ItemTouchInteractionCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command for <see cref="ItemLongPressed "/>event.
        /// </summary>
        /// <value>A <see cref="ICommand"/> objects that describes the resource associated to this <see cref="ItemLongPressed "/>.</value>
        /// <example>
        /// The following code example illustrates the use of the ItemLongPressedCommand.
        /// <code lang="XAML">
        /// <![CDATA[
        /// <tbar:SfToolbar ItemLongPressedCommand="{Binding LongPressCommand}" >
        /// </tbar:SfToolbar>
        /// ]]>
        /// </code>
        /// <code lang="C#">
        ///   toolbar.ItemLongPressedCommand = ViewModel.LongPressCommand;
        /// </code>
        /// </example>
        public ICommand ItemLongPressedCommand
        {
            get { return (ICommand)GetValue(ItemLongPressedCommandProperty); }
            set { SetValue(ItemLongPressedCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command for <see cref="SelectionChanged"/> event.
        /// </summary>
        /// <value>A <see cref="ICommand"/> objects that describes the resource associated to this <see cref="SelectionChanged"/>.
        /// </value>
        /// <example>
        /// The following code example illustrates the use of the SelectionChanged.
        /// <code lang="XAML">
        /// <![CDATA[
        /// <tbar:SfToolbar SelectionChangedCommand="{Binding SelectionChangedCommand}" >
        /// </tbar:SfToolbar>
        /// ]]>
        /// </code>
        /// <code lang="C#">
        ///   toolbar.SelectionChangedCommand = ViewModel.SelectionChangedCommand;
        /// </code>
        /// </example>
        public ICommand SelectionChangedCommand
        {
            get { return (ICommand)GetValue(SelectionChangedCommandProperty); }
            set { SetValue(SelectionChangedCommandProperty, value); }
        }

        /// <summary>
        /// This is null unless the concrete toolbar implements IToolbar. Callers then use the base
        /// layout path.
        /// </summary>
        IToolbar? IToolbarView.ToolbarView => this as IToolbar;

        double IToolbarView.DefaultPadding { get => DefaultPadding; set => DefaultPadding = value; }

        IList<BaseToolbarItem> IToolbarView.ToolbarItems { get => Items; set => Items = value; }

        ObservableCollection<SfToolbarItem> IToolbarView.SelectedItems { get => SelectedItems; set => SelectedItems = value; }

        ObservableCollection<BaseToolbarItem>? IToolbarView.LeadingItems { get => LeadingItems; set => LeadingItems = value; }

        ObservableCollection<BaseToolbarItem>? IToolbarView.TrailingItems { get => TrailingItems; set => TrailingItems = value; }

        ObservableCollection<BaseToolbarItem>? IToolbarView.CenterItems { get => CenterItems; set => CenterItems = value; }

        SfInteractiveScrollView? IToolbarView.ScrollView { get => ScrollView; set => ScrollView = value; }

        /// <summary>
        /// A nested toolbar with no SfToolbar of its own takes the value from its SfToolbar parent.
        /// Without either, it falls back to Horizontal.
        /// </summary>
        ToolbarOrientation IToolbarView.Orientation => (this as SfToolbar)?.Orientation ?? (Parent as SfToolbar)?.Orientation ?? ToolbarOrientation.Horizontal;

        /// <summary>
        /// This is resolved the same way as Orientation. The fallback is Scroll.
        /// </summary>
        ToolbarItemOverflowMode IToolbarView.OverflowMode => (this as SfToolbar)?.OverflowMode ?? (Parent as SfToolbar)?.OverflowMode ?? ToolbarItemOverflowMode.Scroll;

        ToolbarToolTipSettings? IToolbarView.ToolTipSettings => ToolTipSettings;

        double IToolbarView.ItemSpacing => ItemSpacing;

        ToolbarSelectionMode IToolbarView.SelectionMode { get => SelectionMode; set => SelectionMode = value; }

        double IToolbarView.SelectionCornerRadius { get => SelectionCornerRadius; set => SelectionCornerRadius = value; }

        SfToolbarLayout? IToolbarView.ToolbarLayout { get => ToolbarLayout; set => ToolbarLayout = value; }

        SfToolbarItem? IToolbarView.SelectedItem { get => SelectedItem; set => SelectedItem = value; }

        SfToolbarItem? IToolbarView.PreviousSelectedItem { get => PreviousSelectedItem; set => PreviousSelectedItem = value; }

        List<SfToolbarItem> IToolbarView.SelectedToolbarItem { get => SelectedToolbarItem; set => SelectedToolbarItem = value; }

        bool IToolbarView.EnableLiquidGlassEffect => (this as SfToolbar)?.EnableLiquidGlassEffect ?? (Parent as SfToolbar)?.EnableLiquidGlassEffect ?? false;

        double IToolbarView.CornerRadius => (this as SfToolbar)?.CornerRadius ?? (Parent as SfToolbar)?.CornerRadius ?? 0;

        bool IToolbarView.IsRTL => ToolbarHelper.GetEffectiveFlowDirection(this) == (Microsoft.Maui.FlowDirection)FlowDirection.RightToLeft;

        /// <summary>
        /// Passes the touch interaction to the overlay toolbars while the back icon is visible.
        /// </summary>
        /// <param name="e">The pointer event arguments.</param>
        public void OnTouch(PointerEventArgs e)
        {
            // Touches are forwarded only while an overlay is active, which is when the back icon
            // is shown.
            if (BackIcon == null || !BackIcon.IsVisible)
                return;

            foreach (IView child in Children)
            {
                if (child is SfOverlayToolbar overlayToolbar)
                {
                    overlayToolbar.OnTouchInteraction(e);
                }
            }
        }

        /// <summary>
        /// Called when the ItemSelection is occurred.
        /// </summary>
        /// <param name="toolbarItem">The changed selected toolbar item.</param>
        /// <param name="previousToolbarItem">The previous selected toolbar item.</param> 
        void IToolbarView.InvokeTappedEvent(SfToolbarItem toolbarItem, SfToolbarItem? previousToolbarItem)
        {
            // The overlay needs the main toolbar's items before the tap shows it, so that it can
            // return to them later.
            if (toolbarItem.OverlayToolbar != null)
                toolbarItem.OverlayToolbar.MainToolbarItems = Items;

            ((IToolbarView)this).TriggerTapCommand(new ToolbarTappedEventArgs() { NewToolbarItem = toolbarItem, PreviousToolbarItem = previousToolbarItem });
        }

        /// <summary>
        /// Determines whether can raise command.
        /// </summary>
        /// <returns></returns>
        bool IToolbarView.CanRaiseTapCommand()
        {
            return this.Tapped != null || TappedCommand != null;
        }

        /// <summary>
        /// Trigger the item tap command when <see cref="ToolBarBase.Tapped"/> event is invoked.
        /// </summary>
        void IToolbarView.TriggerTapCommand(ToolbarTappedEventArgs tappedEventArgs)
        {
            var toolbarView = ((IToolbarView)this).ToolbarView;
            // The overlay toolbar is shown before the listener check, so it opens even when
            // nothing handles the tap.
            toolbarView?.ShowOverlayToolbar(tappedEventArgs);

            if (!((IToolbarView)this).CanRaiseTapCommand())
                return;

            // When Tapped has any subscriber, TappedCommand is not executed at all. The event
            // takes precedence over the command.
            if (Tapped != null)
            {
                Tapped.Invoke(this, tappedEventArgs);
            }
            else if (TappedCommand!.CanExecute(tappedEventArgs))
            {
                TappedCommand.Execute(tappedEventArgs);
            }
        }

        /// <summary>
        /// Triggers the Selection changed comnmand.
        /// </summary>
        /// <param name="items">The toolbarSelectionChangedEventArgs.</param>
        void IToolbarView.TriggerSelectionChangedCommand(ToolbarSelectionChangedEventArgs toolbarSelectionChangedEventArgs)
        {
            if (!((IToolbarView)this).CanRaiseSelectionChangedCommand())
                return;

            // The event takes precedence here. SelectionChangedCommand runs only when nobody
            // subscribes to SelectionChanged.
            if (SelectionChanged != null)
            {
                SelectionChanged.Invoke(this, toolbarSelectionChangedEventArgs);
            }
            else if (SelectionChangedCommand!.CanExecute(toolbarSelectionChangedEventArgs))
            {
                SelectionChangedCommand.Execute(toolbarSelectionChangedEventArgs);
            }
        }

        /// <summary>
        /// Called when the ItemSelection is occurred.
        /// </summary>
        /// <param name="newToolbarItems">The selected toolbar items.</param>
        /// <param name="oldToolbarItems">The old selected toolbar items.</param>
        void IToolbarView.InvokeSelectionChangedEvent(List<SfToolbarItem> newToolbarItems, List<SfToolbarItem>? oldToolbarItems)
        {
            ((IToolbarView)this).TriggerSelectionChangedCommand(new ToolbarSelectionChangedEventArgs() { NewToolbarItems = newToolbarItems, OldToolbarItems = oldToolbarItems });
        }

        /// <summary>
        /// Called when a ItemTouchInteraction occurs.
        /// </summary>
        /// <param name="toolbarItem">The changed touched toolbar item.</param>
        /// <param name="pointerAction">The touched action.</param>
        void IToolbarView.InvokeTouchEvent(SfToolbarItem toolbarItem, ToolbarItemPointerActions pointerAction)
        {
            ((IToolbarView)this).TriggerTouchCommand(new ToolbarItemTouchInteractionEventArgs
            {
                ToolbarItem = toolbarItem,
                PointerActions = pointerAction
            });
        }

        void IToolbarView.InvokeLongPressEvent(SfToolbarItem toolbarItem)
        {
            ((IToolbarView)this).TriggerLongPressCommand(new ToolbarItemLongPressedEventArgs
            {
                ToolbarItem = toolbarItem
            });
        }

        bool IToolbarView.CanRaiseTouchCommand()
        {
            return ItemTouchInteraction != null || ItemTouchInteractionCommand != null;
        }

        bool IToolbarView.CanRaiseLongPressCommand()
        {
            return ItemLongPressed != null || ItemLongPressedCommand != null;
        }

        /// <summary>
        /// Trigger the item touch interaction command when <see cref="ToolBarBase.ItemTouchInteraction"/> event is invoked.
        /// </summary>
        /// <param name="touchedEventArgs">Arguments for the ItemTouchInteraction event.</param>
        void IToolbarView.TriggerTouchCommand(ToolbarItemTouchInteractionEventArgs touchedEventArgs)
        {
            if (!((IToolbarView)this).CanRaiseTouchCommand())
                return;

            // The same precedence applies: the command runs only when the event has no
            // subscribers. CanRaiseTouchCommand guarantees the command is non-null in that case.
            if (ItemTouchInteraction != null)
            {
                ItemTouchInteraction.Invoke(this, touchedEventArgs);
            }
            else if (ItemTouchInteractionCommand!.CanExecute(touchedEventArgs))
            {
                ItemTouchInteractionCommand.Execute(touchedEventArgs);
            }
        }

        void IToolbarView.TriggerLongPressCommand(ToolbarItemLongPressedEventArgs longPressedEventArgs)
        {
            if (!((IToolbarView)this).CanRaiseLongPressCommand())
                return;

            // The long-press command runs only when ItemLongPressed has no subscribers.
            if (ItemLongPressed != null)
            {
                ItemLongPressed.Invoke(this, longPressedEventArgs);
            }
            else if (ItemLongPressedCommand!.CanExecute(longPressedEventArgs))
            {
                ItemLongPressedCommand.Execute(longPressedEventArgs);
            }
        }

        /// <summary>
        /// Determines whether can raise command.
        /// </summary>
        /// <returns></returns>
        bool IToolbarView.CanRaiseSelectionChangedCommand()
        {
            return SelectionChanged != null || SelectionChangedCommand != null;
        }

        void IToolbarView.OverlayButtonOnEnterClick()
        {
            ToolbarHelper.ReturnMainToolbarVisibility(this);
        }

        SfToolbarItem? IToolbarView.GetPreviousSelectedItem() => ToolbarLayout?.GetPreviousSelectedItem();

        void IToolbarView.UpdatePreviousSelectedItem(SfToolbarItem? previousSelectedItem) => ToolbarLayout?.UpdatePreviousSelectedItem(previousSelectedItem);

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolBarBase"/> class.
        /// </summary>
        internal ToolBarBase()
        {
            InternalSelectedItems = new ObservableCollection<SfToolbarItem>();
            // The toolbar registers itself as its own touch listener so that OnTouch receives
            // pointer events.
            this.AddTouchListener(this);
            // Reading SelectedItems runs its defaultValueCreator, so the default collection exists
            // and is tracked before any value is assigned.
            SelectedItems?.CollectionChanged += OnSelectedItemsCollectionChanged;
        }

        internal void OnScrollViewScrollChanged(object? sender, ScrollChangedEventArgs e)
        {
            // Subscribers are notified first. Navigation buttons are updated only in
            // NavigationButtons mode on an SfToolbar.
            ScrollChanged?.Invoke(sender, e);
            if (((IToolbarView)this).OverflowMode == ToolbarItemOverflowMode.NavigationButtons &&
                this is SfToolbar toolbarView)
            {
                toolbarView.UpdateNavigationButtonsOnScroll(e.ScrollX, e.ScrollY);
            }
        }

        internal void Dispose()
        {
            // A snapshot is iterated because removing items changes Children.
            foreach (var view in Children.ToList())
            {
                this.Children.Remove(view);
            }

            if (ToolbarLayout != null)
            {
                // Removal runs from the last index down, so removing an item does not shift the
                // children not yet visited.
                for (int j = ToolbarLayout.Count() - 1; j >= 0; j--)
                {
                    if (ToolbarLayout.Children[j] is View item)
                        ToolbarLayout.Remove(item);
                }

                ToolbarLayout.Clear();
                ToolbarLayout = null;
            }

            Children.Clear();
            ToolbarLayout?.Clear();
        }

        internal void SetToolbarItemParent()
        {
            foreach (var item in Items)
            {
                // Items that already have a parent keep it. Only unparented items are claimed by
                // this toolbar.
                if (item.Parent == null)
                {
                    item.Parent = this;
                }
            }
        }

        internal void RemoveToolbarItemParent()
        {
            foreach (var item in Items)
            {
                // Every parent is cleared, including ones this toolbar did not set.
                if (item.Parent != null)
                {
                    item.Parent = null;
                }
            }
        }

        /// <summary>
        /// Arranges the Back Icon and content area within the toolbar bounds based on the orientation.
        /// </summary>
        internal void ArrangeBackIconAndContent(Microsoft.Maui.Graphics.Rect bounds, bool isHorizontal)
        {
            Microsoft.Maui.Graphics.Rect childBounds;
            double x, y, width, height;
            OverlayToolbarBackIconPosition backIconAlignment = OverlayToolbarBackIconPosition.Start;

            foreach (IView? child in this.Children)
            {
                if (child == null || !((View)child).IsVisible) continue;

                // The alignment is read from the overlay toolbar as children are visited. A back
                // icon that comes before the overlay in Children is therefore arranged at Start.
                if (child is SfOverlayToolbar overlayTbe)
                    backIconAlignment = overlayTbe.BackIconAlignment;

                if (child == BackIcon)
                {
                    // Back button visual size
                    if (isHorizontal)
                    {
                        width = BackButtonSize;
                        height = bounds.Height;
                        // At End, the icon is placed from bounds.Width. For example, a width of
                        // 400 gives x = 344 for the 56-wide icon.
                        x = backIconAlignment == OverlayToolbarBackIconPosition.Start ? bounds.X : (bounds.Width - width);
                        y = bounds.Y;
                    }
                    else
                    {
                        width = bounds.Width;
                        height = BackButtonSize;
                        x = bounds.X;
                        y = backIconAlignment == OverlayToolbarBackIconPosition.Start ? bounds.Y : (bounds.Height - height);
                    }

                    childBounds = new Microsoft.Maui.Graphics.Rect(x, y, width, height);
                }
                else if (child is SfInteractiveScrollView || child is SfToolbarLayout)
                {
                    double dividedLineStrokeThickness = DividedLineStrokeThickness;
                    // Items area (scroll view) - adjust position and size
                    if (isHorizontal)
                    {
                        // With the back icon at Start, bounds X 0, width 400 and a divider of 1,
                        // the items get x = 57 and width 343. At End, they get x = 0 and width
                        // 343, leaving the right-hand 57 for the icon and divider.
                        x = BackIcon != null ? (backIconAlignment == OverlayToolbarBackIconPosition.Start ? bounds.X + BackButtonSize + dividedLineStrokeThickness : bounds.X) : bounds.X;
                        y = bounds.Y;
                        width = bounds.Width - BackButtonSize - dividedLineStrokeThickness;
                        height = bounds.Height;
                    }
                    else
                    {
                        x = bounds.X;
                        // In the vertical case the same arithmetic applies to Y and height. For
                        // example, with a height of 300 and the icon at Start, the items get y =
                        // 57 and height 243.
                        y = BackIcon != null ? (backIconAlignment == OverlayToolbarBackIconPosition.Start ? bounds.Y + BackButtonSize + dividedLineStrokeThickness : bounds.Y) : bounds.Y;
                        width = bounds.Width;
                        height = bounds.Height - BackButtonSize - dividedLineStrokeThickness;
                    }

                    childBounds = new Microsoft.Maui.Graphics.Rect(x, y, width, height);
                }
                else if (child is SfOverlayToolbar)
                {
                    double dividedLineStrokeThickness = DividedLineStrokeThickness;
                    if (isHorizontal)
                    {
                        x = BackIcon != null ? (backIconAlignment == OverlayToolbarBackIconPosition.Start ? bounds.X + BackButtonSize + dividedLineStrokeThickness : bounds.X) : bounds.X;
                        y = bounds.Y;
                        width = bounds.Width;
                        height = bounds.Height;
                    }
                    else
                    {
                        x = bounds.X;
                        y = BackIcon != null ? (backIconAlignment == OverlayToolbarBackIconPosition.Start ? bounds.Y + BackButtonSize + dividedLineStrokeThickness : bounds.Y) : bounds.Y;
                        width = bounds.Width;
                        height = bounds.Height;
                    }
                    childBounds = new Microsoft.Maui.Graphics.Rect(x, y, width, height);
                }
                else
                {
                    // Any other child fills the whole bounds.
                    childBounds = bounds;
                }

                child.Arrange(childBounds);
            }
        }

        /// <summary>
        /// Updates the size of the Back Icon and overlay within the given constraints.
        /// </summary>
        internal void UpdateBackIconSize(bool isHorizontal, ref double width, ref double height)
        {
            if (BackIcon == null) return;
            // The icon and its tap gesture are added only on the first call, so repeated measures
            // do not stack tap handlers.
            if (!Children.Contains(BackIcon))
            {
                Add(BackIcon);
                // The icon is measured against the full constraints before they are reduced for
                // the overlay.
                BackIcon.Measure(width, height);


                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += OnBackIconTapped;
                BackIcon.GestureRecognizers.Add(tapGesture);
            }

            // Adjust overlay size
            if (isHorizontal)
            {
                // The reserved space must match the BackButtonSize used in
                // ArrangeBackIconAndContent. For example, a width of 400 leaves 344. The divider
                // thickness is not subtracted here.
                width -= BackButtonSize;
            }
            else
            {
                height -= BackButtonSize;
            }
        }

        /// <summary>
        /// Updates the selected items in the toolbar and notifies if there are changes.
        /// </summary>
        internal void UpdateAndNotifySelectionChanges()
        {
            // Store the current selections before update
            var oldSelections = new List<SfToolbarItem>(InternalSelectedItems);
            // Update to the new selection
            UpdateSelectedItems();
            // Compare and invoke the event only if selections have changed
            var newSelections = new List<SfToolbarItem>(InternalSelectedItems);
            // Swapping one selection for another of equal count raises no event on this path.
            if (oldSelections.Count != newSelections.Count)
            {
                // The internal overload takes the old list first and the new list second. The
                // IToolbarView overload takes them the other way round.
                InvokeSelectionChangedEvent(oldSelections, newSelections);
            }
        }

        /// <summary>
        /// Called when the selection is changed.
        /// </summary>
        /// <param name="oldToolbarItems">The old selected toolbar items.</param>
        /// <param name="newToolbarItems">The new selected toolbar items.</param>
        internal void InvokeSelectionChangedEvent(List<SfToolbarItem> oldToolbarItems, List<SfToolbarItem> newToolbarItems)
        {
            ToolbarSelectionChangedEventArgs toolbarArgs = new()
            {
                OldToolbarItems = oldToolbarItems,
                NewToolbarItems = newToolbarItems
            };

            // Unlike TriggerSelectionChangedCommand, this path raises both the event and the
            // command when both are set.
            if (SelectionChanged != null)
            {
                SelectionChanged.Invoke(this, toolbarArgs);
            }

            if (SelectionChangedCommand != null && SelectionChangedCommand.CanExecute(toolbarArgs))
            {
                SelectionChangedCommand.Execute(toolbarArgs);
            }
        }

        /// <summary>
        /// Updates the SelectedItems.
        /// </summary>
        internal void UpdateSelectedItems()
        {
            if (SelectedItems == null)
            {
                ClearSelectedItems();
                return;
            }

            // Positions follow SelectedItems order. Items that are already selected are skipped by
            // AddSelectedItems and do not shift later inserts.
            int i = 0;
            foreach (var selectedItem in SelectedItems)
            {
                AddSelectedItems(selectedItem, i);
                i++;
            }
        }

        /// <summary>
        /// Updates the tappedItem to checked state or unchecked state.
        /// </summary>
        internal void ClearItemView()
        {
            SfToolbarItem? selectedToolbarItem;
            // This clears only the visual state. InternalSelectedItems keeps its entries.
            foreach (var InternalSelectedItem in InternalSelectedItems)
            {
                if (InternalSelectedItem is SfToolbarItem && Items.Contains(selectedToolbarItem = InternalSelectedItem))
                {
                    var selectedItemView = selectedToolbarItem.DefaultView as DefaultToolbarItemView;
                    if (selectedItemView?.IsSelected == true)
                    {
                        selectedItemView?.ClearSelection();
                    }
                }
            }
        }

        protected override void OnHandlerChanged()
        {
            base.OnHandlerChanged();
            // The layout is built once, on the first handler attach. A derived toolbar that
            // implements IToolbar builds its own layout. Otherwise the private one below is used.
            if (ToolbarLayout == null)
            {
                this.SetToolbarItemParent();
                var toolbarView = ((IToolbarView)this).ToolbarView;
                if (toolbarView != null)
                {
                    toolbarView.InitializeToolbarLayout();
                }
                else
                {
                    this.InitializeToolbarLayout();
                }
            }
            // A null Handler means the view was detached, so collection handlers are released and
            // the overlay layouts are disposed. ToolbarLayout itself stays set, so a later attach
            // does not build another layout.
            if (this.Handler == null)
            {
                foreach (var item in Children.OfType<SfOverlayToolbar>().ToList())
                {
                    item.InternalSelectedItems?.CollectionChanged -= OnSelectedItemsCollectionChanged;
                    if (item.ToolbarLayout != null)
                        item.ToolbarLayout.DisposeToolbarLayout();
                }
                SelectedItems?.CollectionChanged -= OnSelectedItemsCollectionChanged;
            }
        }

        private static void OnItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ToolBarBase)?.RaisePropertyChanged(nameof(Items), oldValue);
        }

        private static void OnItemSpacingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ToolBarBase)?.RaisePropertyChanged(nameof(ItemSpacing));
        }

        private static void OnToolTipSettingsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ToolBarBase)?.RaisePropertyChanged(nameof(ToolTipSettings));
        }

        private static void OnSelectionModePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ToolBarBase)?.RaisePropertyChanged(nameof(SelectionMode), oldValue);
        }

        private static void OnDividedLineStrokeThicknessChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ToolBarBase)?.RaisePropertyChanged(nameof(DividedLineStrokeThickness));
        }

        private static void OnDividedLineStrokeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ToolBarBase)?.RaisePropertyChanged(nameof(DividedLineStroke));
        }

        private static void OnSelectionCornerRadiusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ToolBarBase)?.RaisePropertyChanged(nameof(SelectionCornerRadius), oldValue);
        }

        private static void OnSelectedItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Replacing SelectedItems has an effect only in Multiple mode. In Single mode the new
            // collection is not subscribed to.
            if (bindable is not ToolBarBase toolbar || toolbar.SelectionMode != ToolbarSelectionMode.Multiple)
                return;

            // A null collection clears every selection. The event is raised here without a count
            // comparison, so it fires even when nothing was selected.
            if (toolbar.SelectedItems is null)
            {
                // Clear the selection
                var oldSelections = new List<SfToolbarItem>(toolbar.InternalSelectedItems);
                toolbar.ClearSelectedItems();
                var newSelections = new List<SfToolbarItem>(toolbar.InternalSelectedItems);
                toolbar.InvokeSelectionChangedEvent(oldSelections, newSelections);
                return;
            }
            else
            {
                // Unsubscribing first keeps the handler from being attached twice when the same
                // collection is assigned again.
                toolbar.SelectedItems.CollectionChanged -= toolbar.OnSelectedItemsCollectionChanged;
                toolbar.SelectedItems.CollectionChanged += toolbar.OnSelectedItemsCollectionChanged;
                // The new collection is only added to the current selection. Items selected
                // earlier and missing from it stay selected, because UpdateSelectedItems only
                // adds.
                toolbar.UpdateAndNotifySelectionChanges();
            }
        }

        private static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // SelectedItem is ignored in Multiple mode, where SelectedItems drives selection.
            if (bindable is not ToolBarBase toolbar || toolbar.SelectionMode == ToolbarSelectionMode.Multiple)
                return;

            // The selection is applied only once the item has a view. Before the layout exists,
            // InitializeToolbarLayout applies it later.
            if (toolbar.SelectedItem != null && (toolbar.SelectedItem?.DefaultView != null || toolbar.SelectedItem?.View != null))
            {
                // UpdateItemSelection still needs the old PreviousSelectedItem, so the assignment
                // below must come after it.
                ToolbarHelper.UpdateItemSelection(toolbar.SelectedItem, toolbar.PreviousSelectedItem, toolbar);

                if (toolbar.SelectedItem.OverlayToolbar != null && toolbar is SfToolbar sfToolbar)
                {
                    sfToolbar.ShowOverlayToolbarView(toolbar.SelectedItem.OverlayToolbar);
                }

                toolbar.PreviousSelectedItem = toolbar.SelectedItem;
            }
            else if (toolbar.PreviousSelectedItem != null)
            {
                var selectedItemView = toolbar?.PreviousSelectedItem?.DefaultView as DefaultToolbarItemView;
                selectedItemView?.ClearSelection();
                var oldSelectedItems = toolbar?.SelectedToolbarItem?.ToList();
                // The old list is copied before removal, so the event receives distinct before and
                // after lists.
                toolbar?.SelectedToolbarItem?.Remove(toolbar.PreviousSelectedItem);
                toolbar?.InvokeSelectionChangedEvent(oldSelectedItems!, toolbar!.SelectedToolbarItem);
            }
        }

        private void RaisePropertyChanged(string propertyName, object? oldValue = null)
        {
            // Only Items, SelectionMode and SelectionCornerRadius pass an old value. For other
            // properties OldValue is null.
            ToolbarPropertyChanged?.Invoke(this, new ToolbarPropertyChangedEventArgs(propertyName)
            {
                OldValue = oldValue
            });
        }

        internal void InitializeToolbarLayout()
        {
            ToolbarLayout = new SfToolbarLayout(this);
            LayoutOptions options = ToolbarHelper.GetLayoutOptions(ToolbarItemAlignment.Center);
            // Only a horizontal SfToolbar parent gets horizontal centering. Any other parent,
            // including none, gets the vertical arrangement.
            if (Parent is SfToolbar toolbar && toolbar.Orientation == ToolbarOrientation.Horizontal)
            {
                ToolbarLayout.HorizontalOptions = options;
                ToolbarLayout.VerticalOptions = LayoutOptions.Fill;
            }
            else
            {
                ToolbarLayout.VerticalOptions = options;
                ToolbarLayout.HorizontalOptions = LayoutOptions.Fill;
            }
            this.Add(ToolbarLayout);
            // Update selection after child setup
            if (SelectionMode == ToolbarSelectionMode.Multiple && SelectedItems != null && InternalSelectedItems != null && SelectedItems.Count > 0)
            {
                UpdateAndNotifySelectionChanges();
            }
            else if ((PreviousSelectedItem?.DefaultView == null && SelectedItem?.DefaultView != null) || (PreviousSelectedItem?.View == null && SelectedItem?.View != null))
            {
                ToolbarHelper.UpdateItemSelection(SelectedItem, PreviousSelectedItem, this);
                PreviousSelectedItem = SelectedItem;
            }
        }

        private void OnBackIconTapped(object? sender, TappedEventArgs e)
        {
            ToolbarHelper.ReturnMainToolbarVisibility(this);
        }

        private void OnSelectedItemsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (SelectionMode != ToolbarSelectionMode.Multiple)
                return;

            // Capture old state for event comparison
            List<SfToolbarItem> oldSelections = new(InternalSelectedItems);
            // This holds the last item added by an Add or Replace, so the notification checks
            // below can skip items that open an overlay toolbar. It starts as a fresh item so the
            // later OverlayToolbar checks always have an object to read.
            SfToolbarItem overlayToolbar = new SfToolbarItem();
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (SfToolbarItem item in e.NewItems?.OfType<SfToolbarItem>() ?? Array.Empty<SfToolbarItem>())
                    {
                        // Every item in a multi-item Add is given the same NewStartingIndex.
                        // AddSelectedItems moves an out-of-range index, such as -1, to the end.
                        AddSelectedItems(item, e.NewStartingIndex);
                        overlayToolbar = item;
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (SfToolbarItem item in e.OldItems?.OfType<SfToolbarItem>() ?? Array.Empty<SfToolbarItem>())
                    {
                        // The removed item stays selected if another entry for it is still in
                        // SelectedItems. Only its last occurrence unselects it.
                        if (!SelectedItems!.Contains(item))
                        {
                            RemoveSelectedItems(item);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                    SfToolbarItem? wantToSelect = null;
                    foreach (SfToolbarItem item in e.OldItems?.OfType<SfToolbarItem>() ?? Array.Empty<SfToolbarItem>())
                    {
                        RemoveSelectedItems(item);
                        wantToSelect = item;
                    }
                    foreach (SfToolbarItem item in e.NewItems?.OfType<SfToolbarItem>() ?? Array.Empty<SfToolbarItem>())
                    {
                        AddSelectedItems(item, e.NewStartingIndex);
                        overlayToolbar = item;
                    }

                    // If the replaced item still appears elsewhere in SelectedItems, it is
                    // selected again at the end of InternalSelectedItems. The replacement then
                    // keeps its own selection.
                    if (wantToSelect != null && SelectedItems!.Contains(wantToSelect))
                    {
                        AddSelectedItems(wantToSelect, InternalSelectedItems.Count);
                    }
                    else
                    {
                        // The replaced item is no longer selected, so the event is raised here
                        // whatever the counts are. The early return skips the count-based
                        // notification at the end.
                        var unSelectionList = new List<SfToolbarItem>(InternalSelectedItems);
                        if (overlayToolbar?.OverlayToolbar == null)
                        {
                            InvokeSelectionChangedEvent(oldSelections, unSelectionList);
                        }
                        return;
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    ClearSelectedItems();
                    break;
            }

            var newSelections = new List<SfToolbarItem>(InternalSelectedItems);
            // The event is raised only when the number of selected items changed. A Remove or
            // Reset that leaves the count the same raises nothing. It is also skipped when the
            // last added item owns an OverlayToolbar. For Remove and Reset, the item checked is
            // the placeholder created at the start of this method.
            if (oldSelections.Count != newSelections.Count && overlayToolbar!.OverlayToolbar == null)
            {
                InvokeSelectionChangedEvent(oldSelections, newSelections);
            }
        }

        private void AddSelectedItems(SfToolbarItem item, int index)
        {
            // Only items that are in Items, not yet selected, and without an overlay toolbar can
            // be selected. Duplicates in SelectedItems are therefore added once.
            if (Items.Contains(item) && !InternalSelectedItems.Contains(item) && item.OverlayToolbar == null)
            {
                var selectedItemView = item.DefaultView as DefaultToolbarItemView;
                // A default view must not already be selected. An item with a custom View has no
                // DefaultToolbarItemView and is accepted anyway. An item with neither view is
                // skipped, because a null view does not compare equal to false.
                if (selectedItemView?.IsSelected == false || item.View != null)
                {
                    selectedItemView?.UpdateSelection();
                    // Out-of-range positions are appended instead of throwing. For example, with 2
                    // items selected, an index of 5 or -1 becomes 2.
                    if (index < 0 || index > InternalSelectedItems.Count)
                    {
                        index = InternalSelectedItems.Count;
                    }
                    InternalSelectedItems.Insert(index, item);
                }
            }
        }

        private void RemoveSelectedItems(SfToolbarItem item)
        {
            // These conditions mirror AddSelectedItems, so only items that could have been
            // selected here are removed.
            if (Items.Contains(item) && InternalSelectedItems.Contains(item) && item.OverlayToolbar == null)
            {
                var selectedItemView = item.DefaultView as DefaultToolbarItemView;
                if (selectedItemView?.IsSelected == true || item.View != null)
                {
                    selectedItemView?.ClearSelection();
                    InternalSelectedItems.Remove(item);
                }
            }
        }

        private void ClearSelectedItems()
        {
            SfToolbarItem? selectedToolbarItem;
            // Only items still present in Items get their visual cleared. The list below is
            // emptied either way.
            foreach (var InternalSelectedItem in InternalSelectedItems)
            {
                if (InternalSelectedItem is SfToolbarItem && Items.Contains(selectedToolbarItem = InternalSelectedItem))
                {
                    var selectedItemView = selectedToolbarItem.DefaultView as DefaultToolbarItemView;
                    if (selectedItemView?.IsSelected == true)
                    {
                        selectedItemView?.ClearSelection();
                    }
                }
            }
            InternalSelectedItems.Clear();
        }
    }
}
