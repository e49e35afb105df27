/*
 * Lays out, paints and hit-tests the ring of radial menu items, and swaps what is shown as
 * submenus are opened and closed. Measuring splits the sweep evenly among Children and stores each
 * sector's start angle and sweep in parallel lists. Arranging, drawing and hit testing read those
 * lists by child index. Touches flow through OnTouch: the hit test records the sector under the
 * pointer, a pressed drag can rotate the ring, and a plain release selects the item and pushes it
 * on a navigation stack if it has enabled sub-items. Submenu depth lives in drillDownLevel,
 * TotalItems and that stack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Internals;
using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;

namespace Syncfusion.Maui.RadialMenu
{
    /// <summary>
    /// Represents the backmost layout class within the SfRadialMenu view, utilized for positioning the content views of SfRadialMenu items at its back all.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The <see cref="RearView"/> class inherits from the <see cref="SfView"/> class and has different other backend classes 
    /// like <see cref="SfRadialMenu"/>, <see cref="RoundButtonView"/> and <see cref="TextDrawingHelper"/> class to handle the touch interaction and rendering part.
    /// </para>
    /// <para>
    /// The <see cref="RearView"/> manages the child items added to it through the <see cref="SfRadialMenuItem"/>.
    /// </para>
    /// <para>
    /// This clas also provids track mouse touch interactions with the radial menu, including selecting item, opening submenus, and cancel the opened submenus.
    /// </para>
    /// </remarks>           
    internal class RearView : SfView, ITouchListener
    {
        #region Fields

        /// <summary>
        /// End of the full sweep computed by GetAngle; it is kept between calls, so without a menu
        /// the previous value is reused.
        /// </summary>
        private double endAngle;
        /// <summary>
        /// Total sweep in degrees shared by all sectors, from GetAngle; for a StartAngle of at most
        /// 360 it is 359.9999.
        /// </summary>
        private double sectorAngle;
        /// <summary>
        /// Sum of the per-child sector values from CalculateTotalValues, used as the divisor so
        /// each sector's sweep is its share of sectorAngle.
        /// </summary>
        private double total;
        private double sectorDataPoint;
        /// <summary>
        /// Sweep of the sector being measured, in degrees, not an end angle.
        /// </summary>
        private double sectorEndAngle;
        /// <summary>
        /// Scratch value: GetAngle writes the menu's start into it, then the measure loop
        /// overwrites it with each item's start angle.
        /// </summary>
        private double sectorStartAngle;
        /// <summary>
        /// Scratch pair written by SetAngle and read right after; drawEndAngle carries the sector's
        /// sweep, so the sector ends at drawStartAngle + drawEndAngle.
        /// </summary>
        private double drawStartAngle;
        private double drawEndAngle;
        /// <summary>
        /// Half of RimRadius, set during measure; it is the hit-test radius and the separator
        /// length, and divided by 1.5 it gives the distance at which item views are centered.
        /// </summary>
        public float radius;
        /// <summary>
        /// Touch angle captured on press by CalculateAngle; rotation while dragging is measured
        /// against it.
        /// </summary>
        private double initialAngle;
        /// <summary>
        /// Center of the view, refreshed on every touch event and read by CalculateAngle.
        /// </summary>
        private double centerX;
        private double centerY;
        private Point itemPoint;
        /// <summary>
        /// Position of the last press; movement is measured from here to decide whether a gesture
        /// passes movementThreshold.
        /// </summary>
        private Point lastMousePosition;
        private const int resultByTwo = 2;
        /// <summary>
        /// Distance, in the same units as touch points, that a move must exceed before it counts as
        /// a drag.
        /// </summary>
        private const int movementThreshold = 10;
        internal SfRadialMenu? sfRadialMenu = null;
        internal RoundButtonView? initialRoundView = null;
        /// <summary>
        /// One value per child, written by CalculateTotalValues with Insert at index i, so the
        /// value read back at i is the one just computed.
        /// </summary>
        private IList<double> sectorValues = new List<double>();
        /// <summary>
        /// Parallel to Children: start angle of each sector in degrees, measured from the positive
        /// X axis and growing clockwise on screen because Y points down.
        /// </summary>
        private IList<double> sectorStartValues = new List<double>();
        /// <summary>
        /// Parallel to Children: the sweep of each sector in degrees.
        /// </summary>
        private IList<double> sectorEndValues = new List<double>();
        /// <summary>
        /// Top-level item views; ArrangeChildren replaces this list in custom layout and
        /// ClearRadialItemsView sets it to null, after which several methods create a new one.
        /// </summary>
        internal ObservableCollection<SfRadialMenuItem>? radialItemsViews = new ObservableCollection<SfRadialMenuItem>();
        /// <summary>
        /// Items of the submenu currently shown when drillDownLevel is above zero.
        /// </summary>
        internal ObservableCollection<SfRadialMenuItem>? radialSubItemViews = new ObservableCollection<SfRadialMenuItem>();
        /// <summary>
        /// Stack of shown collections indexed by level: entry 0 is the top level saved on the first
        /// drill-down, each later entry the submenu opened at that depth.
        /// </summary>
        internal ObservableCollection<ObservableCollection<SfRadialMenuItem>> TotalItems = new ObservableCollection<ObservableCollection<SfRadialMenuItem>>();
        /// <summary>
        /// Items placed by the last ArrangeChildren call, removed from Children before the next
        /// arrangement is inserted.
        /// </summary>
        private ObservableCollection<SfRadialMenuItem> previousCollection = new ObservableCollection<SfRadialMenuItem>();
        internal ObservableCollection<View> itemTemplateViews = new ObservableCollection<View>();
        /// <summary>
        /// Zero at the top level; InitializeSubView adds one and ClearAndInitialize removes one.
        /// </summary>
        internal int drillDownLevel = 0;
        internal TextDrawingHelper? textDrawingHelper = null;
        /// <summary>
        /// Index of the sector under the pointer, set as a side effect of IsPointInRadialMenu and
        /// reset by UpdateMouseIndex(false); -1 means none.
        /// </summary>
        private int selectedIndex = -1;
        /// <summary>
        /// True between a press inside the ring and the next release; it picks PressedColor over
        /// HoveredColor and the "Pressed" state.
        /// </summary>
        private bool isPressed = false;
        /// <summary>
        /// Set once a pressed move passes movementThreshold; a release while it is set selects
        /// nothing.
        /// </summary>
        private bool isMoved = false;
        private bool isSelected = false;
        /// <summary>
        /// Set when a press outside the ring closes an open menu; ClearTotalItems reads it to put
        /// the top-level items back, then clears it.
        /// </summary>
        private bool isTouchedOutBounds = false;
        /// <summary>
        /// Whether Children and the stored sector lists have the same count; DrawArc sets it and
        /// DrawStroke relies on it in the same draw pass.
        /// </summary>
        private bool isMatchingCount = false;
        private SfRadialMenuItem? selectedItem = null;
        /// <summary>
        /// Item whose submenu is shown at the current level, looked up by UpdateItemsCount and read
        /// by SettingSegmentIndex.
        /// </summary>
        private SfRadialMenuItem? navigatedMenuItem = null;
        /// <summary>
        /// Number of slots for custom layout; SettingSegmentIndex decrements it on SegmentIndex
        /// collisions, so UpdateItemsCount must run before each arrangement.
        /// </summary>
        private int itemsCount = 0;
        /// <summary>
        /// Navigation stack of items whose submenus were opened, added on release; entry
        /// drillDownLevel - 1 is the parent of the current level.
        /// </summary>
        private List<object> radialMenuItemsObject = new List<object>();

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a view with no owning menu; members that check sfRadialMenu for null then skip
        /// their work.
        /// </summary>
        public RearView()
        {
        }

        /// <summary>
        /// Stores the owning menu and round view, which most members null-check, then hooks up
        /// helpers and binds both overlay colors to theme resource keys.
        /// </summary>
        public RearView(SfRadialMenu radialMenu, RoundButtonView roundButtonView)
        {
            sfRadialMenu = radialMenu;
            initialRoundView = roundButtonView;
            InitializeElements();
            SetDynamicResource(HoveredColorProperty, "SfRadialMenuRearViewHoveredColor");
            SetDynamicResource(PressedColorProperty, "SfRadialMenuRearViewPressedColor");
        }

        #endregion

        #region Internal properties

        /// <summary>
        /// Fill drawn over the sector under the pointer when no press is active; the default is a
        /// gray at 8% opacity.
        /// </summary>
        internal static readonly BindableProperty HoveredColorProperty =
            BindableProperty.Create(
                nameof(HoveredColor),
                typeof(Color),
                typeof(RearView),
                Color.FromRgba(0.28, 0.27, 0.31, 0.08),
                BindingMode.OneWayToSource);


        internal Color HoveredColor
        {
            get => (Color)GetValue(HoveredColorProperty);
            set => SetValue(HoveredColorProperty, value);
        }


        /// <summary>
        /// Fill drawn over the sector under the pointer while pressed; the default is the same gray
        /// at 12% opacity.
        /// </summary>
        internal static readonly BindableProperty PressedColorProperty =
            BindableProperty.Create(
                nameof(PressedColor),
                typeof(Color),
                typeof(RearView),
                Color.FromRgba(0.28, 0.27, 0.31, 0.12),
                BindingMode.OneWayToSource);
 
        internal Color PressedColor
        {
            get => (Color)GetValue(PressedColorProperty);
            set => SetValue(PressedColorProperty, value);
        }
        
        #endregion

        #region OverriddenMethods

        /// <inheritdoc />
        protected override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            // Both lists are rebuilt from scratch on every measure so they stay parallel to the
            // current Children.
            sectorStartValues.Clear();
            sectorEndValues.Clear();

            if (sfRadialMenu != null)
            {
                // GetRadius returns half of RimRadius, e.g. 300 gives 150, or 0 when RimRadius is
                // -1 or lower.
                radius = GetRadius(sfRadialMenu.RimRadius);
            }

            // GetAngle also writes sectorStartAngle, which the loop below then replaces per item.
            sectorAngle = GetAngle();

            total = CalculateTotalValues();

            for (int i = 0; i < Children.Count; i++)
            {
                int count = Children.Count;
                sectorDataPoint = (float)sectorValues[i];
                // Every child has the same value sectorAngle / count and total is their sum, so
                // this is about sectorAngle / count; a NaN value gives a zero sweep. E.g. four
                // children and 359.9999 give 89.999975.
                sectorEndAngle = (float)(Math.Abs(float.IsNaN((float)sectorDataPoint) ? 0 : sectorDataPoint) * (sectorAngle / total));

                float itemAngle = 0;
                if (sfRadialMenu != null)
                {
                    // Starts the first sector half a sector before StartAngle + 180, so that
                    // sector is centered on it; e.g. StartAngle 0 and four children give 135, 225,
                    // 315 and 405, the last becoming 45 after the % 360 below.
                    itemAngle = (float)(sfRadialMenu.StartAngle + 180 - 360f / count / 2f + (360f / count) * i);
                }

                sectorStartAngle = itemAngle % 360;
                SetAngle(sectorStartAngle, sectorEndAngle);

                sectorStartValues.Add(drawStartAngle);
                sectorEndValues.Add(drawEndAngle);
                sectorStartAngle += sectorEndAngle;
            }

            return new Size(widthConstraint, heightConstraint);
        }

        /// <inheritdoc />
        protected override Size ArrangeContent(Rect bounds)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                // Children without stored sector values are left unarranged.
                if (sectorStartValues.Count > i && sectorEndValues.Count > i)
                {
                    SetAngle(sectorStartValues[i], sectorEndValues[i]);
                    Point origin = new Point
                    {
                        X = bounds.Center.X,
                        Y = bounds.Center.Y
                    };

                    // Centers each item at its sector's middle angle, at radius / 1.5 from the
                    // center; e.g. RimRadius 300 gives radius 150 and a distance of 100, and start
                    // 135 with sweep 90 puts the item at 180 degrees, left of center.
                    itemPoint = CalculateRegion(drawStartAngle, drawEndAngle, (float)(radius / 1.5), origin);

                    var item = Children[i];
                    // The item is measured against the whole bounds and centered on that point;
                    // its size is not limited to the sector.
                    var measureItem = item.Measure(bounds.Width, bounds.Height);
                    var itemRect = new Rect
                    {
                        X = itemPoint.X - (measureItem.Width / 2),
                        Y = itemPoint.Y - (measureItem.Height / 2),
                        Height = measureItem.Height,
                        Width = measureItem.Width,
                    };

                    item.Arrange(itemRect);
                }
            }

            return bounds.Size;
        }

        /// <inheritdoc />
        protected override void OnDraw(ICanvas canvas, RectF dirtyRect)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                if (sfRadialMenu != null)
                {
                    float centerX = dirtyRect.Center.X;
                    float centerY = dirtyRect.Center.Y;

                    // RimRadius is used as the side of the wedge's bounding square, so the wedge
                    // radius equals the radius field set in measure.
                    float minScale = (float)sfRadialMenu.RimRadius;

                    RectF bounds = CalculateArcBounds(centerX, centerY, minScale);

                    // DrawArc returns an empty path when Children and the stored lists differ in
                    // count, so nothing is filled until the next measure.
                    PathF path = DrawArc(bounds, i);

                    UpdateFillPaint(canvas, path, i);
                    DrawStroke(canvas, centerX, centerY);
                }
            }
        }

        #endregion

        #region TouchHandeling

        /// <summary>
        /// Defines the action that must be taken when a touch event occurs within a specified context.
        /// </summary>
        /// <param name="e">The <see cref="PointerEventArgs"/> object associated with the touch event, containing information about the point at which the touch occurred
        /// and the action performed on it.</param>
        public void OnTouch(PointerEventArgs e)
        {
            Point touchPoint = e.TouchPoint;
            // Stored for CalculateAngle, which rotation uses; hit testing takes the center from
            // Bounds instead.
            centerX = Width / 2;
            centerY = Height / 2;

            // Pointer actions other than press, move and release are ignored.
            switch (e.Action)
            {
                case PointerActions.Pressed:
                    OnTouchDown(touchPoint);
                    break;
                case PointerActions.Moved:
                    OnTouchMove(touchPoint);
                    break;
                case PointerActions.Released:
                    OnTouchUp(touchPoint);
                    break;
            }
        }

        private void OnTouchDown(Point touchPoint)
        {
            if (Children.Any())
            {
                // IsPointInRadialMenu also records the sector under the pointer in selectedIndex,
                // which the cast of Children below depends on.
                if (IsPointInRadialMenu(radius, touchPoint.X, touchPoint.Y))
                {
                    lastMousePosition = touchPoint;
                    isPressed = true;
                    // Updates visual states and redraws so the pressed overlay appears at once.
                    UpdateMouseIndex(true);
                    initialAngle = CalculateAngle(touchPoint);

                    RadialMenuItemEventArgs itemEventArgs = new RadialMenuItemEventArgs();
                    var radialMenuItem = (SfRadialMenuItem)Children[selectedIndex];
                    radialMenuItem.OnTouchDown(itemEventArgs);
                }
                else
                {
                    // A press outside the ring closes an open menu; the flag tells ClearTotalItems
                    // to restore the top-level items.
                    if (sfRadialMenu != null && sfRadialMenu.isOpen)
                    {
                        isTouchedOutBounds = true;
                        sfRadialMenu.IsOpen = false;
                    }
                }
            }
        }

        private void OnTouchMove(Point touchPoint)
        {
            // Drag handling applies only inside the ring and outside the center button; anything
            // else clears the hover state and selectedIndex.
            if (initialRoundView != null && IsPointInRadialMenu(radius, touchPoint.X, touchPoint.Y) && !initialRoundView.IsTouchPointInsideBounds(touchPoint))
            {
                Point movementVector = CalculateMovementVector(touchPoint);
                // Straight-line distance from the last press; e.g. a press at (100, 100) and the
                // pointer at (106, 108) give 10, which does not exceed the threshold of 10.
                double movementDistance = Math.Sqrt(movementVector.X * movementVector.X + movementVector.Y * movementVector.Y);

                if (Math.Abs(movementDistance) > movementThreshold)
                {
                    // With a press the ring rotates if EnableRotation is set, and the gesture
                    // becomes a drag either way, so the release will not select; without a press,
                    // the move only refreshes hover for the sector just hit-tested.
                    if (isPressed && sfRadialMenu != null)
                    {
                        RotateViewWithItem(sfRadialMenu.EnableRotation, touchPoint);
                        isMoved = true;
                    }
                    else
                    {
                        UpdateMouseIndex(true);
                    }
                }
            }
            else
            {
                UpdateMouseIndex(false);
            }
        }

        private void OnTouchUp(Point touchPoint)
        {
            // A release that ended a drag or landed outside the ring selects nothing; the state
            // reset below still runs in both cases.
            if (IsPointInRadialMenu(radius, touchPoint.X, touchPoint.Y) && !isMoved)
            {
                // One item is selected at a time, so the previous selection flag is cleared first.
                if (selectedItem != null && selectedItem.isSelected)
                {
                    selectedItem.isSelected = false;
                }

                var itemTappedEventArgs = new ItemTappedEventArgs();
                RadialMenuItemEventArgs itemEventArgs = new RadialMenuItemEventArgs();

                // Index set by the hit test in the condition above.
                selectedItem = (SfRadialMenuItem)Children[selectedIndex];
                selectedItem.isSelected = true;
                selectedItem?.OnTouchUp(itemEventArgs);
                selectedItem?.OnItemTapped(itemTappedEventArgs);

                // Only enabled items with at least one entry in Items open a submenu.
                var hasChildren = selectedItem?.Items?.Count > 0 && selectedItem.IsEnabled;

                if (hasChildren && sfRadialMenu != null && selectedItem != null)
                {
                    sfRadialMenu.AnimateScaleView();
                    // Pushed on the navigation stack that UpdateItemsCount and
                    // AddRadialItemsIfNotPresent read at drillDownLevel - 1.
                    radialMenuItemsObject.Add(selectedItem);

                    // Unless the menu's isBackCancelled flag is set, the round view is told to
                    // stop showing the center button and to rebuild its views.
                    if (!sfRadialMenu.isBackCancelled && initialRoundView != null)
                    {
                        initialRoundView.showCenterButton = false;
                        initialRoundView.RemoveAndAddViews();
                    }
                }
            }

            // Runs on every release; UpdateMouseIndex(false) sets visual states with the old index
            // and then sets selectedIndex to -1.
            isPressed = false;
            isMoved = false;
            UpdateMouseIndex(false);
        }

        #endregion

        #region Drawing

        private RectF CalculateArcBounds(float centerX, float centerY, float minScale)
        {
            // Square of side minScale centered on (centerX, centerY): (2 * centerX - minScale) / 2
            // equals centerX - minScale / 2, so a center of 200 and RimRadius 300 give left 50.
            float left = (centerX * 2 - minScale) / 2;
            float top = (centerY * 2 - minScale) / 2;
            float width = minScale;
            float height = minScale;

            return new RectF(left, top, width, height);
        }

        private PathF DrawArc(in RectF bounds, int index)
        {
            // Stored in a field so DrawStroke, called right after in the same pass, skips
            // separators under the same condition.
            isMatchingCount = Children.Count == sectorStartValues.Count;

            if (isMatchingCount)
            {
                SetAngle(sectorStartValues[index], sectorEndValues[index]);

                var path = new PathF();
                // Starting at the center and closing the path makes a pie wedge rather than an
                // open arc.
                path.MoveTo(bounds.Center.X, bounds.Center.Y);

                // Covers start to start + sweep, negated and drawn clockwise; e.g. start 135 and
                // sweep 90 pass -135 and -225.
                path.AddArc(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom,
                    -(float)drawStartAngle, -(float)(drawStartAngle + drawEndAngle), true);

                path.Close();

                return path;
            }
            else
            {
                return new PathF();
            }
        }

        private void UpdateFillPaint(ICanvas canvas, PathF path, int index)
        {
            var item = (SfRadialMenuItem)Children[index];

            bool isDisabledState = false;

            // The default fill is the menu's RimColor, or transparent when there is no menu.
            Brush brush = !isDisabledState ? sfRadialMenu?.RimColor ?? Colors.Transparent : Colors.Transparent;

            // A disabled menu or item keeps the rim fill and gets no hover or press overlay.
            if (sfRadialMenu != null && sfRadialMenu.IsEnabled && item != null && item.IsEnabled && !isDisabledState)
            {
                if (item != null)
                {
                    // The selection color wins over the item's own background; a transparent
                    // background falls back to the rim color.
                    if (item.isSelected && sfRadialMenu != null)
                    {
                        brush = sfRadialMenu.SelectionColor;
                    }
                    else if (item.BackgroundColor != Colors.Transparent)
                    {
                        brush = item.BackgroundColor;
                    }
                }

                canvas.SetFillPaint(brush, path.Bounds);
                canvas.FillPath(path);
            }
            else
            {
                canvas.SetFillPaint(brush, path.Bounds);
                canvas.FillPath(path);
                return;
            }

            if (item != null)
            {
                // Stored in the field; placeholder items from CreateEmptyRadialMenuItem never get
                // the hover or press overlay.
                isSelected = selectedIndex == index && !item.isEmptyItem;
            }

            if (isSelected)
            {
                DrawSelection(canvas, path);
            }
        }

        private void DrawSelection(ICanvas canvas, PathF path)
        {
            // A copy of the wedge is filled again with a translucent color on top of the base
            // fill.
            PathF selectionPath = new PathF(path);
            Brush brush = isPressed ? PressedColor : HoveredColor;
            canvas.SetFillPaint(brush, selectionPath.Bounds);
            canvas.FillPath(selectionPath);
        }

        /// <summary>
        /// The item at hoveredIndex is "Pressed" while pressed and under the pointer, and "Hovered"
        /// when only under the pointer with isHovered true; others are "Normal", and a disabled
        /// view gives "Disabled" to all.
        /// </summary>
        private string GetVisualState(bool isHovered, int hoveredIndex)
        {
            if (IsEnabled)
            {
                if (isPressed && selectedIndex == hoveredIndex)
                {
                    return "Pressed";
                }
                else if (selectedIndex == hoveredIndex && isHovered)
                {
                    return "Hovered";
                }
                else
                    return "Normal";
            }
            else
            {
                return "Disabled";
            }
        }

        private void DrawStroke(ICanvas canvas, double centerX, double centerY)
        {
            // No separators when there are no items or the menu sets SeparatorThickness to 0.
            if (Children.Count == 0 || (sfRadialMenu != null && sfRadialMenu.SeparatorThickness == 0))
            {
                return;
            }

            for (int i = 0; i < Children.Count; i++)
            {
                if (isMatchingCount)
                {
                    // One line per sector, from the center to the rim at its start angle; e.g. a
                    // start of 90 points straight down, because Y grows downward, with length
                    // radius.
                    double angle = sectorStartValues[i] * Math.PI / 180;

                    Point startPoint = new Point()
                    {
                        X = (float)(centerX + Math.Cos(angle) * radius),
                        Y = (float)(centerY + Math.Sin(angle) * radius)
                    };

                    if (sfRadialMenu != null)
                    {
                        canvas.StrokeSize = (float)sfRadialMenu.SeparatorThickness;
                        // A transparent SeparatorColor falls back to RimColor.
                        canvas.StrokeColor = (sfRadialMenu.SeparatorColor == Colors.Transparent) ? sfRadialMenu.RimColor : sfRadialMenu.SeparatorColor;
                    }

                    canvas.DrawLine((float)centerX, (float)centerY, (float)startPoint.X, (float)startPoint.Y);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Every child gets an equal share, sectorAngle / Children.Count, and NaN values are left
        /// out of the sum; e.g. three children and 359.9999 give 119.99997 each and a total of
        /// 359.9999.
        /// </summary>
        private double CalculateTotalValues()
        {
            double total = 0;

            for (int i = 0; i < Children.Count; i++)
            {
                double value = sectorAngle / Children.Count;
                sectorValues.Insert(i, value);

                if (!double.IsNaN(sectorValues[i]))
                {
                    total += Math.Abs(sectorValues[i]);
                }
            }

            return total;
        }

        /// <summary>
        /// Offset from the press position, not from the previous move event.
        /// </summary>
        private Point CalculateMovementVector(Point currentPoint)
        {
            double dx = currentPoint.X - lastMousePosition.X;
            double dy = currentPoint.Y - lastMousePosition.Y;

            return new Point(dx, dy);
        }

        /// <summary>
        /// Point at the sector's middle angle, start + sweep / 2, because the second argument is a
        /// sweep, at the given distance from origin along cos and sin with Y pointing down.
        /// </summary>
        private Point CalculateRegion(double getStartAngle, double getEndAngle, float radius, Point origin)
        {
            Point centroidPoint = new Point();
            double midAngle = (getStartAngle + getEndAngle / 2) * Math.PI / 180;
            centroidPoint.X = (float)(origin.X + Math.Cos(midAngle) * radius);
            centroidPoint.Y = (float)(origin.Y + Math.Sin(midAngle) * radius);

            return centroidPoint;
        }

        /// <summary>
        /// Angle of the touch around the center in degrees from 0 to 360, counterclockwise on
        /// screen because Y is flipped; a point directly above the center gives 90. This differs
        /// from GetTouchAngle and is used only for rotation deltas.
        /// </summary>
        private double CalculateAngle(Point touchLocation)
        {
            double angleRadians = Math.Atan2(centerY - touchLocation.Y, touchLocation.X - centerX);
            double angleDegrees = angleRadians * (180 / Math.PI);
            angleDegrees = (angleDegrees + 360) % 360;

            return angleDegrees;
        }

        private float GetRadius(double rimRadius)
        {
            if (rimRadius > -1 && sfRadialMenu != null)
            {
                return (float)(sfRadialMenu.RimRadius / 2);
            }

            return 0;
        }

        private double GetAngle()
        {
            if (sfRadialMenu != null)
            {
                // When StartAngle is at most 360 the sweep is a full turn starting there;
                // otherwise EndAngle is used and the start is taken as 0.
                endAngle = (sfRadialMenu.StartAngle <= 360) ? sfRadialMenu.StartAngle + 360 : sfRadialMenu.EndAngle;
                sectorStartAngle = (sfRadialMenu.StartAngle <= 360) ? sfRadialMenu.StartAngle : 0;
            }

            // Subtracting 0.0001 keeps a full turn just below 360, giving 359.9999; larger spans
            // are reduced with % 360.
            double value = endAngle - sectorStartAngle - 0.0001;

            if (Math.Abs(value) > 360)
            {
                value %= 360;
            }

            return value;
        }

        /// <summary>
        /// Angle in degrees from 0 to 360, clockwise on screen from the positive X axis, the same
        /// convention as the stored sector starts; a point directly below the center gives 90.
        /// Negative atan2 results get 2π added.
        /// </summary>
        private double GetTouchAngle(float x, float y)
        {
            double deltaX = x - Bounds.Width / 2;
            double deltaY = y - Bounds.Height / 2;

            double angle = Math.Atan2(deltaY, deltaX);

            if (angle < 0)
            {
                angle = (2 * Math.PI) + angle;
            }

            double angleInDegrees = (angle * 180 / Math.PI);

            return angleInDegrees;
        }

        /// <summary>
        /// Only fills the scratch fields read right after by DrawArc, ArrangeContent and
        /// MeasureContent; the second value is a sweep.
        /// </summary>
        private void SetAngle(double startAngle, double endAngle)
        {
            drawStartAngle = (float)startAngle;
            drawEndAngle = (float)endAngle;
        }

        /// <summary>
        /// Reports whether (x, y) lies within radius of the center and inside some sector, writing
        /// that sector's index to selectedIndex. With no match, or when the stored lists do not
        /// match Children, it returns false and leaves selectedIndex unchanged.
        /// </summary>
        private bool IsPointInRadialMenu(double radius, double x, double y)
        {
            double centerX = Bounds.Width / 2;
            double centerY = Bounds.Height / 2;

            double touchAngles = GetTouchAngle((float)x, (float)y);
            bool isMatchingCount = Children.Count == sectorStartValues.Count;

            for (int i = 0; i < Children.Count; i++)
            {
                if (isMatchingCount)
                {
                    double touchX = x - centerX;
                    double touchY = y - centerY;

                    double distance = Math.Sqrt((touchX * touchX) + (touchY * touchY));
                    
                    // Start plus sweep, the sector's end; it passes 360 for a sector that wraps
                    // around zero.
                    double totalAngle = Math.Abs(sectorStartValues[i]) + Math.Abs(sectorEndValues[i]);
                    double totalAngleDimension = totalAngle % 360;

                    if (distance <= radius)
                    {
                        if (touchAngles >= sectorStartValues[i] && touchAngles <= totalAngle)
                        {
                            selectedIndex = i;

                            return true;
                        }
                        else if (totalAngle > 360)
                        {
                            if (totalAngleDimension <= sectorStartValues[i] && touchAngles <= totalAngleDimension)
                            {
                                selectedIndex = i;

                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The ring turns by the angle change since the press, and each item turns back by the same
        /// amount so its content keeps its screen orientation. E.g. a press above the center (90)
        /// and the pointer now to the right (0) add 90 to Rotation.
        /// </summary>
        private void RotateViewWithItem(bool isRotationEnabled, Point point)
        {
            if (isRotationEnabled)
            {
                double newAngle = CalculateAngle(point);
                double rotation = initialAngle - newAngle;

                Rotation += rotation;

                for (int i = 0; i < Children.Count; i++)
                {
                    var child = Children[i] as SfRadialMenuItem;

                    if (child != null)
                    {
                        child.Rotation -= rotation;
                    }
                }
            }
        }

        /// <summary>
        /// An existing SfRadialMenuItem is used as it is; other data is wrapped in a new item whose
        /// text comes from DisplayMemberPath, or whose content comes from ItemTemplate when one is
        /// set. The result is appended to radialItemsViews when that list exists.
        /// </summary>
        private SfRadialMenuItem CreateAndAddRadialItem(object item)
        {
            SfRadialMenuItem radialItem;

            if (item is SfRadialMenuItem originalRadialItem)
            {
                radialItem = originalRadialItem;
            }
            else
            {
                radialItem = new SfRadialMenuItem();

                if (sfRadialMenu?.ItemTemplate == null)
                {
                    InitializeRadialItem(radialItem, item);
                }
                else
                {
                    var view = GenerateItemView(item);
                    radialItem.Children.Add(view);
                }
            }

            radialItemsViews?.Add(radialItem);
            return radialItem;
        }

        /// <summary>
        /// A DataTemplateSelector picks the template per data item, with this view as the
        /// container.
        /// </summary>
        private View GenerateItemView(object item)
        {
            var template = new DataTemplate();

            if (sfRadialMenu != null)
            {
                template = sfRadialMenu.ItemTemplate;

                if (template is DataTemplateSelector selector)
                {
                    template = selector.SelectTemplate(item, this);
                }
            }

            return CreateViewFromTemplate(template, item);
        }

        /// <summary>
        /// The created content must be a View for the cast to succeed; the data item becomes its
        /// BindingContext only if the template did not set one.
        /// </summary>
        private View CreateViewFromTemplate(DataTemplate? template, object bindingContext)
        {
            var item = template.CreateContent();

            var newItem = (View)item;

            if (newItem.BindingContext == null)
            {
                newItem.BindingContext = bindingContext;
            }

            return newItem;
        }

        /// <summary>
        /// Text comes from the property named by DisplayMemberPath, read through reflection; with
        /// no path set, the text is empty.
        /// </summary>
        [UnconditionalSuppressMessage("Trimming", "IL2026:Members annotated with 'RequiresUnreferencedCodeAttribute' require dynamic access otherwise can break functionality when trimming application code", Justification = "<Pending>")]
        private void InitializeRadialItem(SfRadialMenuItem radialItem, object radialItemData)
        {
            if (sfRadialMenu != null)
            {
                string? displayMemberPath = sfRadialMenu.DisplayMemberPath;

                Action<SfRadialMenuItem, object> setTextAction = (SfRadialMenuItem item, object value) => item.Text = value?.ToString() ?? string.Empty;

                if (!string.IsNullOrEmpty(displayMemberPath))
                {
                    object? propertyValue = GetPropertyValue(displayMemberPath, radialItemData);
                    setTextAction(radialItem, propertyValue);
                }
                else
                {
                    setTextAction(radialItem, string.Empty);
                }
            }
        }

        /// <summary>
        /// Looks up a public property by name on the item's runtime type; a missing property or a
        /// null value yields string.Empty.
        /// </summary>
        [RequiresUnreferencedCode("The GetPropertyValue is not trim compatible")]
        private object GetPropertyValue(string propertyName, object item)
        {
            object? value = null;
            PropertyInfo? property = item.GetType().GetProperty(propertyName);

            if (property != null)
            {
                value = property.GetValue(item);
            }

            if (value is object)
            {
                return value;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Runs only while some sector is under the pointer. Selected items go to "Selected" and
        /// the rest to the state from GetVisualState; since UpdateMouseIndex calls this before
        /// resetting selectedIndex, a release still resets the last hovered item.
        /// </summary>
        void ChangeVisualStateFunction(bool isMousePointing)
        {
            if (Children.Count > 0 && selectedIndex != -1)
            {
                int count = Children.Count;
                for (int i = 0; i < count; i++)
                {
                    SfRadialMenuItem? view = (SfRadialMenuItem)Children[i];
                    string state = "";
                    if (view != null && view.isSelected)
                    {
                        state = "Selected";
                    }
                    else
                    {
                        state = GetVisualState(isMousePointing, i);
                    }

                    VisualStateManager.GoToState(view, state);
                }
            }
        }

        /// <summary>
        /// Only top-level additions change Children; default layout inserts the item at its index,
        /// custom layout rebuilds the whole slot arrangement.
        /// </summary>
        void AddItemToChildren(SfRadialMenuItem item, int index)
        {
            if (drillDownLevel == 0)
            {
                if(sfRadialMenu?.LayoutType == LayoutType.Default)
                {
                    Children.Insert(index, item);              
                }
                else
                {
                    UpdateItemsCount();
                    SettingSegmentIndex();
                }
            }
        }

        void InitializeElements()
        {
            if (initialRoundView != null)
            {
                textDrawingHelper = initialRoundView.textHelper;
            }

            // Sector fills are painted below the child item views so item content stays on top.
            DrawingOrder = DrawingOrder.BelowContent;
            // Size changes rerun measure and draw, since item positions are taken from the bounds
            // center.
            SizeChanged += RearView_SizeChanged;
        }

        /// <summary>
        /// Sets visual states first, then on false clears selectedIndex; both branches redraw so
        /// the overlay follows the pointer.
        /// </summary>
        internal void UpdateMouseIndex(bool IsMousePressedOver)
        {
            ChangeVisualStateFunction(IsMousePressedOver);

            if (IsMousePressedOver)
            {
                InvalidateDrawable();
            }
            else
            {
                selectedIndex = -1;
                InvalidateDrawable();
            }
        }

        /// <summary>
        /// Adds one declared item at index unless it is already known; custom layout only takes
        /// indexes below VisibleSegmentsCount. Rotation is reset and layout invalidated whether or
        /// not the item was added.
        /// </summary>
        internal void InitializeRadialMenuItems(SfRadialMenuItem menuItem, int index)
        {
            if (menuItem == null)
            {
                return;
            }

            if (radialItemsViews == null)
            {
                radialItemsViews = new ObservableCollection<SfRadialMenuItem>();
            }

            if (!radialItemsViews.Contains(menuItem) && !Children.Contains(menuItem))
            {
                if (sfRadialMenu.LayoutType == LayoutType.Default || (LayoutType.Custom == sfRadialMenu.LayoutType && sfRadialMenu.VisibleSegmentsCount > index))
                {
                    menuItem.Parent = this;
                    radialItemsViews?.Insert(index, menuItem);
                    AddItemToChildren(menuItem, index);
                }
            }

            UpdateChildRotation();
            Invalidate();
        }

        /// <summary>
        /// Requires ItemsSource to be a non-empty IList. Default layout appends each wrapped item
        /// to Children in source order, while custom layout places all of them into slots after the
        /// loop.
        /// </summary>
        internal void InitializeRadialMenuItemsSource()
        {
            if (sfRadialMenu != null)
            {
                if (sfRadialMenu.ItemsSource is not IList items || items.Count == 0)
                {
                    return;
                }

                if (radialItemsViews == null)
                {
                    radialItemsViews = new ObservableCollection<SfRadialMenuItem>();
                }


                foreach (var item in items)
                {
                    var newItem = CreateAndAddRadialItem(item);

                    if (sfRadialMenu.LayoutType == LayoutType.Default)
                    {
                        Children.Add(newItem);
                    }
                }

                if (sfRadialMenu.LayoutType == LayoutType.Custom)
                {
                    UpdateItemsCount();
                    SettingSegmentIndex();
                }
            }

            UpdateChildRotation();
        }

        /// <summary>
        /// Opens the submenu of the last selected item. On the first level the top-level items are
        /// saved as TotalItems[0] and taken out of Children; deeper, the current submenu's items
        /// are removed. The new submenu is shown and pushed on TotalItems, so two levels down
        /// TotalItems holds top, sub1 and sub2.
        /// </summary>
        internal void InitializeSubView()
        {
            if (selectedItem?.SubItems == null || selectedItem?.Items?.Count < 0)
            {
                return;
            }

            drillDownLevel++;

            if (Children.Count > 0 && drillDownLevel == 1)
            {
                if (radialItemsViews != null && radialItemsViews != null)
                {
                    TotalItems.Add(radialItemsViews);

                    foreach (var child in radialItemsViews)
                    {
                        Children.Remove(child);
                    }
                    
                }
            }
            else
            {
                if (radialSubItemViews != null)
                {
                    foreach (var child in radialSubItemViews)
                    {
                        Children.Remove(child);
                    }
                }
            }

            radialSubItemViews = selectedItem.SubItems;
            if (radialSubItemViews != null)
            {
                foreach (var item in radialSubItemViews)
                {
                    if (!Children.Contains(item))
                    {
                        if (sfRadialMenu?.LayoutType is LayoutType.Default)
                        {
                            Children.Add(item);
                        }
                        else
                        {
                            UpdateItemsCount();
                            SettingSegmentIndex();
                        }
                    }
                }

                TotalItems.Add(radialSubItemViews);
                UpdateChildRotation();
                Invalidate();
            }
        }

        /// <summary>
        /// Wraps a data item added to the source. At the top level default layout appends it, while
        /// custom layout clears and rebuilds every item from ItemsSource; in a submenu it is only
        /// recorded in radialItemsViews.
        /// </summary>
        internal void AddCollectionItems(object item)
        {
            if (radialItemsViews == null)
            {
                radialItemsViews = new ObservableCollection<SfRadialMenuItem>();
            }

            SfRadialMenuItem newItem = CreateAndAddRadialItem(item);

            if (drillDownLevel == 0 && !Children.Contains(newItem))
            {
                if (sfRadialMenu?.LayoutType is LayoutType.Default)
                {
                    Children.Add(newItem);
                }
                else
                {
                    ClearRadialItemsView();
                    InitializeRadialMenuItemsSource();
                }

                UpdateChildRotation();
                Invalidate();
            }
        }

        /// <summary>
        /// The item must be an SfRadialMenuItem for the cast to succeed; it is dropped from
        /// radialItemsViews, and from Children only at the top level.
        /// </summary>
        internal void RemoveCollectionItems(object item)
        {

            if (radialItemsViews?.Count == 0 || radialItemsViews == null) return;

            SfRadialMenuItem radialItemView = (SfRadialMenuItem)item;

            if (radialItemsViews.Contains(radialItemView))
            {
                radialItemsViews.Remove(radialItemView);

                if (drillDownLevel == 0 && Children.Contains(radialItemView))
                {
                    Children.Remove(radialItemView);
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Undoes any drag rotation on the ring and its items; called whenever the shown set
        /// changes.
        /// </summary>
        internal void UpdateChildRotation()
        {
            Rotation = 0;

            for (int i = 0; i < Children.Count; i++)
            {
                var child = Children[i] as SfRadialMenuItem;

                if (child != null)
                {
                    child.Rotation = 0;
                }
            }
        }

        /// <summary>
        /// Removes the top-level views from Children, disconnects their platform handlers and sets
        /// the list to null; callers that need it again create a new collection.
        /// </summary>
        internal void ClearRadialItemsView()
        {
            if (radialItemsViews == null || radialItemsViews.Count == 0)
            {
                return;
            }

            if (radialItemsViews != null)
            {
                foreach (var item in radialItemsViews)
                {
                    if (Children.Contains(item))
                    {
                        Remove(item);

                        if (item.Handler != null && item.Handler.PlatformView != null)
                        {
                            item.Handler.DisconnectHandler();
                        }
                    }
                }

                radialItemsViews.Clear();
                radialItemsViews = null;
            }
        }

        /// <summary>
        /// Goes back one level: removes the current submenu and makes TotalItems[drillDownLevel]
        /// current, so from level 2 with top, sub1 and sub2 it returns to sub1. Reaching level 0
        /// hands cleanup to ClearTotalItems. The level drops even when TotalItems is empty.
        /// </summary>
        internal void ClearAndInitialize()
        {
            drillDownLevel--;

            if (TotalItems.Count == 0)
            {
                return;
            }

            if (radialSubItemViews != null)
            {
                foreach (var item in radialSubItemViews)
                {
                    if (Children.Contains(item))
                    {
                        Children.Remove(item);
                    }
                }
            }

            // Indexed by the new level, so TotalItems must hold more than drillDownLevel entries.
            radialSubItemViews = TotalItems[drillDownLevel];

            // Default layout re-adds views through UpdateLayoutAndVisibleSegments; custom layout
            // recomputes the slots for the level returned to.
            if (sfRadialMenu?.LayoutType is LayoutType.Default)
            {
                UpdateLayoutAndVisibleSegments();
            }
            else
            {
                UpdateItemsCount();
                SettingSegmentIndex();
            }

            UpdateChildRotation();

            if (drillDownLevel == 0)
            {
                ClearTotalItems();
            }

            Invalidate();
        }

        /// <summary>
        /// Removes every submenu level, depth 1 and up, from Children and disconnects their
        /// handlers. When the menu was closed or a press landed outside, the top-level items are
        /// added back. Then both stacks are emptied and drillDownLevel ends at 0 or below.
        /// </summary>
        internal void ClearTotalItems()
        {
            if (TotalItems == null || TotalItems.Count == 0)
            {
                return;
            }

            for (int depth = 1; depth < TotalItems.Count; depth++)
            {
                foreach (var item in TotalItems[depth])
                {
                    if (Children.Contains(item))
                    {
                        Remove(item);
                        if (item.Handler?.PlatformView != null)
                        {
                            item.Handler.DisconnectHandler();
                        }
                    }
                }
            }

            if (isTouchedOutBounds || (sfRadialMenu != null && (!sfRadialMenu.IsOpen)))
            {
                // Only depth 0, the top-level collection, is restored.
                for (int depth = 0; depth < 1; depth++)
                {
                    foreach (var item in TotalItems[depth])
                    {
                        if (!Children.Contains(item))
                        {
                            Add(item);
                        }
                    }
                }
            }

            TotalItems.Clear();
            radialMenuItemsObject.Clear();

            // A positive level means this ran while a submenu was still shown, so ReverseView is
            // called on the round view before the level is reset.
            if (drillDownLevel > 0)
            {
                drillDownLevel = 1;
                initialRoundView?.ReverseView();
            }

            isTouchedOutBounds = false;
            // Math.Min(0, level) turns any positive level into 0.
            drillDownLevel = Math.Min(0, drillDownLevel);

            if (initialRoundView != null)
            {
                initialRoundView.Invalidate();
            }

            Invalidate();
        }

        /// <summary>
        /// Same cleanup as ClearRadialItemsView, but for the menu's RadialMenuItems collection,
        /// which ends up null on the menu.
        /// </summary>
        internal void ClearRadialMenuItems()
        {
            if (sfRadialMenu?.RadialMenuItems == null || sfRadialMenu?.RadialMenuItems?.Count == 0)
            {
                return;
            }

            if (sfRadialMenu.RadialMenuItems != null)
            {
                foreach (var item in sfRadialMenu.RadialMenuItems)
                {
                    if (Children.Contains(item))
                    {
                        Remove(item);

                        if (item.Handler != null && item.Handler.PlatformView != null)
                        {
                            item.Handler.DisconnectHandler();
                        }
                    }
                }

                sfRadialMenu.RadialMenuItems.Clear();
                sfRadialMenu.RadialMenuItems = null;
            }
        }

        /// <summary>
        /// Removes by position, so index must be valid in both radialItemsViews and Children and
        /// refer to the same item.
        /// </summary>
        internal void RemovePresentItems(SfRadialMenuItem menuItem, int index)
        {
            if (menuItem != null)
            {
                radialItemsViews?.RemoveAt(index);
                Children.RemoveAt(index);
                Invalidate();
            }
        }

        /// <summary>
        /// Every child must be an SfRadialMenuItem; each is asked to redraw itself.
        /// </summary>
        internal void InvalidateChildView()
        {
            if (Children.Count > 0)
            {
                for (int i = 0; i < Children.Count; i++)
                {
                    var view = (SfRadialMenuItem)Children[i];
                    view.InvalidateView();
                }
            }
        }

        /// <summary>
        /// Registers this view's OnTouch with the touch system; RemoveTouchListener clears every
        /// listener on the view.
        /// </summary>
        internal void AddTouchListener()
        {
            this.AddTouchListener(this);
        }

        internal void RemoveTouchListener()
        {
            this.ClearTouchListeners();
        }

        internal void InvalidateLayout()
        {
            InvalidateMeasure();
        }

        internal void InvalidateDraw()
        {
            InvalidateDrawable();
        }

        /// <summary>
        /// Re-measuring recomputes sector angles and positions; redrawing repaints fills and
        /// separators.
        /// </summary>
        internal void Invalidate()
        {
            InvalidateMeasure();
            InvalidateDrawable();
        }

        /// <summary>
        /// Slot count for custom layout. At the top level it is the number of top-level views when
        /// the layout is default or VisibleSegmentsCount is not positive, otherwise
        /// VisibleSegmentsCount. In a submenu the parent from the navigation stack decides the same
        /// way, and it is stored in navigatedMenuItem for SettingSegmentIndex.
        /// </summary>
        internal void UpdateItemsCount()
        {
            if (drillDownLevel == 0)
            {
                if ((sfRadialMenu?.LayoutType == LayoutType.Default || sfRadialMenu?.VisibleSegmentsCount <= 0) && radialItemsViews != null)
                {
                    itemsCount = radialItemsViews.Count;
                }
                else if(sfRadialMenu != null)
                {
                    itemsCount = sfRadialMenu.VisibleSegmentsCount;
                }
            }
            else
            {
                if (radialMenuItemsObject.Count != 0 && radialMenuItemsObject != null)
                {
                    navigatedMenuItem = (SfRadialMenuItem)radialMenuItemsObject[drillDownLevel - 1];
                    if (navigatedMenuItem?.VisibleSegmentsCount <= 0)
                    {
                        if (radialSubItemViews != null)
                        {
                            itemsCount = radialSubItemViews.Count;
                        }
                    }
                    else
                    {
                        if(navigatedMenuItem != null)
                        {
                            itemsCount = navigatedMenuItem.VisibleSegmentsCount;
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Clears the selected flag on every child item and repaints.
        /// </summary>
        internal void ClearSelectionState()
        {
            foreach (var child in Children)
            {
                if (child is SfRadialMenuItem menuItem)
                {
                    menuItem.isSelected = false;
                }
            }
            Invalidate();
        }

        /// <summary>
        /// Builds the custom layout: items with a SegmentIndex take that slot, the rest fill free
        /// slots in order, and empty slots get placeholders, itemsCount in total. E.g. four slots,
        /// A and B both at 1, and unindexed X and Y give X, A, B, Y; three slots, C at 2 and X give
        /// X, a placeholder, C. Items that find no slot are left out.
        /// </summary>
        internal void SettingSegmentIndex()
        {
            var menuItemWithIndex = new ObservableCollection<SfRadialMenuItem>();
            var tempMenuItems = new ObservableCollection<SfRadialMenuItem>();
            var finalMenuItem = new ObservableCollection<SfRadialMenuItem>();
            var Items = new ObservableCollection<SfRadialMenuItem>();

            if (drillDownLevel == 0)
            {
                if (sfRadialMenu?.ItemsSource != null)
                {
                    // Source items are the ItemsSource wrappers or the menu's Items at the top
                    // level, and the parent's SubItems in a submenu.
                    Items = radialItemsViews;
                }
                else
                {
                    Items = sfRadialMenu?.Items;
                }
            }
            else
            {
                Items = navigatedMenuItem?.SubItems;
            }

            if (Items != null)
            {
                foreach (SfRadialMenuItem item in Items)
                {
                    if (item.SegmentIndex != -1)
                    {
                        menuItemWithIndex.Add(item);
                    }
                    else
                    {
                        tempMenuItems.Add(item);
                    }
                }
            }

            // Sorted ascending so slots can be matched in one pass; the exchange sort does not
            // keep the original order of equal indexes.
            menuItemWithIndex = SortItemsBySegmentIndex(menuItemWithIndex);

            int itemWithIndexCounter = 0;
            int CommonCounter = 0;

            for (int counter = 0; counter < itemsCount; counter++)
            {
                if (itemWithIndexCounter < menuItemWithIndex.Count && counter == menuItemWithIndex[itemWithIndexCounter].SegmentIndex)
                {
                    finalMenuItem.Add(menuItemWithIndex[itemWithIndexCounter]);

                    // IF collision occurs
                    while (itemWithIndexCounter + 1 < menuItemWithIndex.Count && menuItemWithIndex[itemWithIndexCounter].SegmentIndex == menuItemWithIndex[itemWithIndexCounter + 1].SegmentIndex)
                    {
                        // Each colliding item takes the next slot and itemsCount drops by one so
                        // the total stays the same; with no slot left, the remaining colliders are
                        // not placed.
                        if (counter + 1 < itemsCount)
                        {
                            finalMenuItem.Add(menuItemWithIndex[itemWithIndexCounter + 1]);
                            itemWithIndexCounter++;
                            // Changes the field, so UpdateItemsCount must run again before the
                            // next arrangement.
                            itemsCount--;
                        }
                        else
                        {
                            break;
                        }
                    }

                    itemWithIndexCounter++;
                }
                else
                {
                    AddItemOrEmptyToCollection(tempMenuItems, ref CommonCounter, finalMenuItem);
                }
            }

            ArrangeChildren(finalMenuItem);
        }

        /// <summary>
        /// Default-layout refresh: the top level is rebuilt from scratch, while a submenu has its
        /// views removed and re-added from the navigation stack.
        /// </summary>
        internal void UpdateLayoutAndVisibleSegments()
        {
            if (drillDownLevel == 0)
            {
                HandleTopLevelDrillDown();
            }
            else
            {
                RemoveInvalidSubItemViews();
                AddOrUpdateLayoutForRadialItems();
                Invalidate();
            }
        }

        ObservableCollection<SfRadialMenuItem> SortItemsBySegmentIndex(ObservableCollection<SfRadialMenuItem> items)
        {
            for (int i = 0; i < items.Count - 1; i++)
            {
                for (int j = i + 1; j < items.Count; j++)
                {
                    if (items[i].SegmentIndex > items[j].SegmentIndex)
                    {
                        SfRadialMenuItem temp = items[i];
                        items[i] = items[j];
                        items[j] = temp;
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// withoutIndexCounter advances even when a placeholder is added.
        /// </summary>
        void AddItemOrEmptyToCollection(ObservableCollection<SfRadialMenuItem> withoutIndexCollection, ref int withoutIndexCounter, ObservableCollection<SfRadialMenuItem> finalCollection)
        {
            if (withoutIndexCounter < withoutIndexCollection.Count)
            {
                finalCollection.Add(withoutIndexCollection[withoutIndexCounter]);
            }
            else
            {
                finalCollection.Add(CreateEmptyRadialMenuItem());
            }
            withoutIndexCounter++;
        }

        /// <summary>
        /// Transparent placeholder that fills a slot; isEmptyItem keeps it from getting the hover
        /// or press overlay.
        /// </summary>
        SfRadialMenuItem CreateEmptyRadialMenuItem()
        {
            return new SfRadialMenuItem
            {
                BackgroundColor = Colors.Transparent,
                isEmptyItem = true
            };
        }

        /// <summary>
        /// If either list is null, both are replaced with new empty collections first. The previous
        /// arrangement leaves Children and the new items are inserted at the front in slot order,
        /// the order measure uses to assign angles. The list then becomes the current top-level or
        /// submenu collection.
        /// </summary>
        void ArrangeChildren(ObservableCollection<SfRadialMenuItem> items)
        {
            if (radialItemsViews == null || sfRadialMenu?.RadialMenuItems == null)
            {
                radialItemsViews = new ObservableCollection<SfRadialMenuItem>();
                if (sfRadialMenu != null) sfRadialMenu.RadialMenuItems = new ObservableCollection<SfRadialMenuItem>();
            }

            foreach (var item in previousCollection)
            { if (Children.Contains(item)) { Children.Remove(item); } }

            previousCollection = new ObservableCollection<SfRadialMenuItem>();

            int counter = 0;
            foreach (SfRadialMenuItem item in items)
            {
                Children.Insert(counter, item);
                previousCollection.Insert(counter, item);
                counter++;
            }

            if (drillDownLevel == 0)
            {
                radialItemsViews = items;
            }
            else
            {
                radialSubItemViews = items;
            }
        }

        /// <summary>
        /// With ItemsSource, the top-level views are rebuilt from the source only when
        /// VisibleSegmentsCount is positive. Otherwise the declared items and views are cleared,
        /// then rebuilt by custom slotting or handed to the menu's InitializeRadialMenuItems.
        /// </summary>
        void HandleTopLevelDrillDown()
        {
            if (sfRadialMenu?.ItemsSource != null)
            {
                int count = sfRadialMenu.VisibleSegmentsCount;
                ClearRadialItemsView();
                if (count > 0)
                {
                    InitializeRadialMenuItemsSource();
                }
            }
            else
            {
                ClearRadialMenuItems();
                ClearRadialItemsView();

                if(sfRadialMenu?.LayoutType == LayoutType.Custom)
                {
                    UpdateCustomLayout();
                }
                else
                {
                    sfRadialMenu?.InitializeRadialMenuItems();
                }
            }
            

            Invalidate();
        }

        /// <summary>
        /// A positive VisibleSegmentsCount rearranges the slots; zero or less clears both item
        /// collections.
        /// </summary>
        void UpdateCustomLayout()
        {
            if(sfRadialMenu!=null )
            {
                int count = sfRadialMenu.VisibleSegmentsCount;
                if (count > 0)
                {
                    UpdateItemsCount();
                    SettingSegmentIndex();
                }
                else
                {
                    ClearRadialMenuItems();
                    ClearRadialItemsView();
                }
            }
        }

        /// <summary>
        /// Takes the current submenu views out of Children but leaves radialSubItemViews itself
        /// intact.
        /// </summary>
        void RemoveInvalidSubItemViews()
        {
            if (radialSubItemViews == null || radialSubItemViews.Count == 0)
                return;

            foreach (var view in radialSubItemViews)
            {
                if (Children.Contains(view))
                {
                    Remove(view);
                }
            }
        }

        void AddOrUpdateLayoutForRadialItems()
        {
            if(sfRadialMenu?.LayoutType is LayoutType.Default)
            {
                AddRadialItemsIfNotPresent();
            }
            else
            {
                UpdateItemsCount();
                SettingSegmentIndex();
            }
        }

        /// <summary>
        /// Reads the parent item at drillDownLevel - 1 on the navigation stack, makes its SubItems
        /// current and adds any that are missing; the stack must hold at least drillDownLevel
        /// entries.
        /// </summary>
        void AddRadialItemsIfNotPresent()
        {
            if (radialMenuItemsObject.Count == 0 || radialMenuItemsObject == null)
            {
                return;
            }

            var radialMenuItem = (SfRadialMenuItem)radialMenuItemsObject[drillDownLevel - 1];

            if (radialMenuItem!=null)
            {
                radialSubItemViews = radialMenuItem.SubItems;
            }

            if (radialSubItemViews != null)
            {
                foreach (var subItemView in radialSubItemViews)
                {
                    if (!Children.Contains(subItemView))
                    {
                        Children.Add(subItemView);
                    }
                }
            }
        }
        private void RearView_SizeChanged(object sender, EventArgs e)
        {
            InvalidateMeasure();
            InvalidateDrawable();
        }
        #endregion
    }
}
