// Stand-in for Syncfusion.Maui.Core (not served here): the base views the control parts derive
// from, written from their callers. A view is a MAUI Layout whose measure and arrange run through
// MeasureContent and ArrangeContent; drawing is the platform renderer's part and is not rebuilt.
using Microsoft.Maui.Layouts;

namespace Syncfusion.Maui.Core
{
    /// <summary>Where a view's own drawing goes relative to its children.</summary>
    public enum DrawingOrder
    {
        AboveContent,
        BelowContent,
    }

    /// <summary>
    /// A layout that measures and arranges its children through <see cref="MeasureContent"/> and
    /// <see cref="ArrangeContent"/>. Children placed with AbsoluteLayout bounds keep those bounds.
    /// </summary>
    public class SfView : Layout
    {
        private IList<View>? children;

        /// <summary>The child views, as views (the layout's own list holds them).</summary>
        public new IList<View> Children => children ??= new ViewList(this);
        /// <summary>Whether the view's drawing is painted above or below its children.</summary>
        public DrawingOrder DrawingOrder { get; set; } = DrawingOrder.AboveContent;

        /// <summary>Asks the platform to repaint the view; without a platform nothing is painted.</summary>
        public void InvalidateDrawable()
        {
        }

        protected virtual void OnDraw(ICanvas canvas, RectF dirtyRect)
        {
        }

        /// <summary>Measures every child and returns the largest, within the constraints.</summary>
        protected virtual Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            double width = 0, height = 0;
            foreach (var child in Children.ToArray())
            {
                var size = child.Measure(widthConstraint, heightConstraint);
                width = Math.Max(width, size.Width);
                height = Math.Max(height, size.Height);
            }
            return new Size(double.IsFinite(widthConstraint) ? widthConstraint : width,
                            double.IsFinite(heightConstraint) ? heightConstraint : height);
        }

        /// <summary>Arranges each child at its AbsoluteLayout bounds when set, else over the whole bounds (over a copy of the children: a search may scroll from another thread while they change).</summary>
        protected virtual Size ArrangeContent(Rect bounds)
        {
            foreach (var child in Children.ToArray())
            {
                if (child is BindableObject bindable && bindable.IsSet(AbsoluteLayout.LayoutBoundsProperty))
                {
                    var rect = AbsoluteLayout.GetLayoutBounds(bindable);
                    child.Arrange(new Rect(bounds.X + rect.X, bounds.Y + rect.Y,
                        rect.Width < 0 ? child.DesiredSize.Width : rect.Width,
                        rect.Height < 0 ? child.DesiredSize.Height : rect.Height));
                }
                else
                {
                    child.Arrange(bounds);
                }
            }
            return bounds.Size;
        }

        protected override ILayoutManager CreateLayoutManager() => new ContentLayoutManager(this);

        // There is no platform measure here: the view measures itself through its layout manager.
        protected override Size MeasureOverride(double widthConstraint, double heightConstraint)
        {
            var margin = Margin;
            var size = CrossPlatformMeasure(widthConstraint - margin.HorizontalThickness, heightConstraint - margin.VerticalThickness);
            double width = WidthRequest >= 0 ? WidthRequest : size.Width;
            double height = HeightRequest >= 0 ? HeightRequest : size.Height;
            width = Math.Max(MinimumWidthRequest >= 0 ? MinimumWidthRequest : 0, width);
            height = Math.Max(MinimumHeightRequest >= 0 ? MinimumHeightRequest : 0, height);
            DesiredSize = new Size(width + margin.HorizontalThickness, height + margin.VerticalThickness);
            return DesiredSize;
        }

        protected override Size ArrangeOverride(Rect bounds)
        {
            Frame = this.ComputeFrame(bounds);
            CrossPlatformArrange(new Rect(0, 0, Frame.Width, Frame.Height));
            return Frame.Size;
        }

        private sealed class ViewList(Layout layout) : IList<View>
        {
            public int Count => layout.Count;

            public bool IsReadOnly => false;

            public View this[int index] { get => (View)layout[index]; set => layout[index] = value; }

            public int IndexOf(View item) => layout.IndexOf(item);

            public void Insert(int index, View item) => layout.Insert(index, item);

            public void RemoveAt(int index) => layout.RemoveAt(index);

            public void Add(View item) => layout.Add(item);

            public void Clear() => layout.Clear();

            public bool Contains(View item) => layout.Contains(item);

            public void CopyTo(View[] array, int arrayIndex) => layout.Cast<View>().ToArray().CopyTo(array, arrayIndex);

            public bool Remove(View item) => layout.Remove(item);

            public IEnumerator<View> GetEnumerator() => layout.Cast<View>().GetEnumerator();

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }

        private sealed class ContentLayoutManager : LayoutManager
        {
            private readonly SfView view;

            public ContentLayoutManager(SfView view) : base(view) => this.view = view;

            public override Size Measure(double widthConstraint, double heightConstraint) => view.MeasureContent(widthConstraint, heightConstraint);

            public override Size ArrangeChildren(Rect bounds) => view.ArrangeContent(bounds);
        }
    }

    /// <summary>An <see cref="SfView"/> that shows one content view.</summary>
    [ContentProperty(nameof(Content))]
    public class SfContentView : SfView
    {
        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(SfContentView), null, propertyChanged: OnContentChanged);

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        private static void OnContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (SfContentView)bindable;
            if (oldValue is View oldView)
                view.Children.Remove(oldView);
            if (newValue is View newView)
                view.Children.Add(newView);
        }
    }
}
