// Stand-in for the Silverlight runtime (System.Windows): elements in a visual tree with parents,
// children, Visibility and the input events the launcher raises. No layout or rendering.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    public abstract partial class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));
        public static readonly DependencyProperty AllowDropProperty = DependencyProperty.Register("AllowDrop", typeof(bool), typeof(UIElement), null);

        /// <summary>
        /// The roots of the open popups, which stand beside the root visual.
        /// </summary>
        internal static readonly List<UIElement> OpenPopups = new List<UIElement>();

        private DependencyObject _parent;

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public bool IsHitTestVisible
        {
            get { return (bool)GetValue(IsHitTestVisibleProperty); }
            set { SetValue(IsHitTestVisibleProperty, value); }
        }

        public bool AllowDrop
        {
            get { return (bool)GetValue(AllowDropProperty); }
            set { SetValue(AllowDropProperty, value); }
        }

        /// <summary>
        /// True while the element is in the tree under Application.RootVisual.
        /// </summary>
        internal bool IsLoaded { get; private set; }

        internal DependencyObject VisualParent
        {
            get { return _parent; }
        }

        /// <summary>
        /// The children of this element in the visual tree (panel children, content, template root, ...).
        /// </summary>
        internal virtual IEnumerable<UIElement> VisualChildren
        {
            get { return Enumerable.Empty<UIElement>(); }
        }

        /// <summary>
        /// Links a child to this element; the child is loaded when this element is.
        /// </summary>
        internal void AddVisualChild(UIElement child)
        {
            if (child == null)
            {
                return;
            }
            child._parent = this;
            if (IsLoaded && !child.IsLoaded)
            {
                child.Load();
            }
        }

        internal void RemoveVisualChild(UIElement child)
        {
            if (child != null && child._parent == this)
            {
                child._parent = null;
                child.Unload();
            }
        }

        internal void Load()
        {
            IsLoaded = true;
            OnLoaded();
            foreach (var child in VisualChildren.ToList())
            {
                if (child != null && !child.IsLoaded)
                {
                    child._parent = child._parent ?? this;
                    child.Load();
                }
            }
        }

        internal void Unload()
        {
            if (!IsLoaded)
            {
                return;
            }
            IsLoaded = false;
            foreach (var child in VisualChildren.ToList())
            {
                child?.Unload();
            }
            OnUnloaded();
        }

        internal virtual void OnLoaded()
        {
        }

        internal virtual void OnUnloaded()
        {
        }

        #region input

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseButtonEventHandler MouseRightButtonDown;
        public event MouseButtonEventHandler MouseRightButtonUp;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event MouseEventHandler MouseMove;
        public event MouseWheelEventHandler MouseWheel;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        /// <summary>
        /// This stub always returns true and captures nothing. Silverlight can refuse capture by
        /// returning false, and it sends later mouse events to the capturing element.
        /// </summary>
        public bool CaptureMouse()
        {
            return true;
        }

        public void ReleaseMouseCapture()
        {
        }

        /// <summary>
        /// Unlike Silverlight's UpdateLayout, this stub runs no layout pass.
        /// </summary>
        public void UpdateLayout()
        {
        }

        /// <summary>
        /// Raises a mouse button event here and on the ancestors until one handles it (the launcher's click).
        /// </summary>
        public void RaiseMouseButton(bool left, bool down, MouseButtonEventArgs e)
        {
            e.OriginalSource = e.OriginalSource ?? this;
            for (UIElement el = this; el != null; el = el._parent as UIElement)
            {
                if (!e.Handled)
                {
                    el.OnMouseButton(left, down, e);
                }
                el.RaiseRoutedHandlers(left ? (down ? MouseLeftButtonDownEvent : MouseLeftButtonUpEvent) : null, e);
            }
        }

        internal virtual void OnMouseButton(bool left, bool down, MouseButtonEventArgs e)
        {
            var handler = left ? (down ? MouseLeftButtonDown : MouseLeftButtonUp) : (down ? MouseRightButtonDown : MouseRightButtonUp);
            handler?.Invoke(this, e);
        }

        public void RaiseMouse(string name, MouseEventArgs e)
        {
            // Only this element's handler runs here. In Silverlight MouseMove bubbles to the
            // ancestors, while MouseEnter and MouseLeave do not.
            var handler = name == "Enter" ? MouseEnter : name == "Leave" ? MouseLeave : MouseMove;
            handler?.Invoke(this, e);
        }

        public void RaiseMouseWheel(MouseWheelEventArgs e)
        {
            // This stub does not pass the event to the ancestors, although MouseWheel bubbles in
            // Silverlight.
            MouseWheel?.Invoke(this, e);
        }

        /// <summary>
        /// Raises a key event here and on the ancestors until one handles it (the launcher's key press).
        /// </summary>
        public void RaiseKey(bool down, KeyEventArgs e)
        {
            for (UIElement el = this; el != null && !e.Handled; el = el._parent as UIElement)
            {
                el.OnKey(down, e);
            }
        }

        internal virtual void OnKey(bool down, KeyEventArgs e)
        {
            (down ? KeyDown : KeyUp)?.Invoke(this, e);
        }

        /// <summary>
        /// Only this element's handler runs here, while GotFocus and LostFocus bubble to the
        /// ancestors in Silverlight.
        /// </summary>
        internal void RaiseFocus(bool got)
        {
            (got ? GotFocus : LostFocus)?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }

        #endregion
    }
}
