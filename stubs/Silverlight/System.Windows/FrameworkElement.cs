// Stand-in for the Silverlight runtime (System.Windows): named elements with resources, data context
// (inherited from the parent), size properties kept as plain values, and Loaded raised when an element
// joins the tree under Application.RootVisual.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace System.Windows
{
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public SizeChangedEventArgs(Size previousSize, Size newSize)
        {
            PreviousSize = previousSize;
            NewSize = newSize;
        }

        public Size PreviousSize { get; private set; }
        public Size NewSize { get; private set; }
    }

    public abstract partial class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN, OnSizeChanged));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN, OnSizeChanged));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0));
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Register("MinHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0));
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty CursorProperty = DependencyProperty.Register("Cursor", typeof(Cursor), typeof(FrameworkElement), null);
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), new PropertyMetadata(OnStyleChanged));
        public static readonly DependencyProperty FlowDirectionProperty = DependencyProperty.Register("FlowDirection", typeof(FlowDirection), typeof(FrameworkElement), null);

        private ResourceDictionary _resources;

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        public object Tag
        {
            get { return GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        public double MinWidth
        {
            get { return (double)GetValue(MinWidthProperty); }
            set { SetValue(MinWidthProperty, value); }
        }

        public double MinHeight
        {
            get { return (double)GetValue(MinHeightProperty); }
            set { SetValue(MinHeightProperty, value); }
        }

        public double MaxWidth
        {
            get { return (double)GetValue(MaxWidthProperty); }
            set { SetValue(MaxWidthProperty, value); }
        }

        public double MaxHeight
        {
            get { return (double)GetValue(MaxHeightProperty); }
            set { SetValue(MaxHeightProperty, value); }
        }

        /// <summary>
        /// No layout runs: the actual size is the size set, else 0.
        /// </summary>
        public double ActualWidth
        {
            get { return double.IsNaN(Width) ? 0 : Width; }
        }

        public double ActualHeight
        {
            get { return double.IsNaN(Height) ? 0 : Height; }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); }
            set { SetValue(HorizontalAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }

        public Cursor Cursor
        {
            get { return (Cursor)GetValue(CursorProperty); }
            set { SetValue(CursorProperty, value); }
        }

        public Style Style
        {
            get { return (Style)GetValue(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }

        public FlowDirection FlowDirection
        {
            get { return (FlowDirection)GetValue(FlowDirectionProperty); }
            set { SetValue(FlowDirectionProperty, value); }
        }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set { _resources = value; }
        }

        public DependencyObject Parent
        {
            get { return VisualParent; }
        }

        /// <summary>
        /// Names registered by the XAML reader for the tree this element is the root of.
        /// </summary>
        internal Dictionary<string, object> NameScope { get; set; }

        /// <summary>
        /// The element or resource of that name in this element's name scope, else in its subtree.
        /// </summary>
        public object FindName(string name)
        {
            // Unlike Silverlight, whose FindName looks in one name scope, this stub also tries the
            // scope of every ancestor before it searches the subtree by Name.
            for (DependencyObject el = this; el != null; el = (el as UIElement)?.VisualParent)
            {
                var scope = (el as FrameworkElement)?.NameScope;
                if (scope != null && scope.TryGetValue(name, out var found))
                {
                    return found;
                }
            }
            return Find(this, name);
        }

        private static FrameworkElement Find(UIElement root, string name)
        {
            var fe = root as FrameworkElement;
            if (fe != null && fe.Name == name)
            {
                return fe;
            }
            return root.VisualChildren.Where(c => c != null).Select(c => Find(c, name)).FirstOrDefault(f => f != null);
        }

        internal override object GetInheritedOrDefault(DependencyProperty dp)
        {
            if (dp == DataContextProperty && VisualParent is FrameworkElement parent)
            {
                return parent.DataContext;
            }
            return base.GetInheritedOrDefault(dp);
        }

        internal override void OnLoaded()
        {
            // This stub raises Loaded at once from Load, inside the call that links the element
            // into the loaded tree, while Silverlight raises Loaded later, after a layout pass.
            Loaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal override void OnUnloaded()
        {
            Unloaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }

        /// <summary>
        /// Raises LayoutUpdated (the launcher does after each pass of its loop).
        /// </summary>
        internal void RaiseLayoutUpdated()
        {
            LayoutUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises SizeChanged here and below, on the elements that have no size of their own and so
        /// stretch with the window, when the host's window is resized.
        /// </summary>
        internal void RaiseStretchSizeChanged(Size previous, Size size)
        {
            if (!double.IsNaN(Width) && !double.IsNaN(Height))
            {
                return;
            }
            // Each visited element is given the window's two sizes as they are, while Silverlight
            // reports each element's own actual size.
            SizeChanged?.Invoke(this, new SizeChangedEventArgs(previous, size));
            foreach (var child in VisualChildren.OfType<FrameworkElement>().ToList())
            {
                child.RaiseStretchSizeChanged(previous, size);
            }
        }

        /// <summary>
        /// This stub raises SizeChanged at once each time Width or Height is set, while Silverlight
        /// raises it only after a layout pass in which ActualWidth or ActualHeight changed.
        /// </summary>
        private static void OnSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fe = (FrameworkElement)d;
            var old = e.Property == WidthProperty ? new Size((double)e.OldValue, fe.Height) : new Size(fe.Width, (double)e.OldValue);
            fe.SizeChanged?.Invoke(fe, new SizeChangedEventArgs(old, new Size(fe.ActualWidth, fe.ActualHeight)));
        }

        /// <summary>
        /// The setters are written as local values. Replacing the style later therefore neither
        /// removes the old style's values nor lets the new style override them. In Silverlight,
        /// style values sit below local values and go away with the style.
        /// </summary>
        private static void OnStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (e.NewValue as Style)?.ApplyTo(d);
        }
    }
}
