// Stand-in for the Silverlight runtime (System.Windows.Controls): controls with one piece of content. An
// element given as content is the control's visual child, or its template's ContentPresenter's; other
// content is shown by a presenter through its ContentTemplate, or as text.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(ContentChanged));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), null);

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                var content = Content as UIElement;
                return content != null && content.VisualParent == this ? base.VisualChildren.Concat(new[] { content }) : base.VisualChildren;
            }
        }

        /// <summary>
        /// The template's presenters that have no content of their own show this control's content.
        /// </summary>
        internal override void OnTemplateInstantiated(UIElement root)
        {
            foreach (var presenter in Presenters(root))
            {
                if (presenter.ReadLocalValue(ContentPresenter.ContentProperty) == DependencyProperty.UnsetValue)
                {
                    AddTemplateBinding(new TemplateBindingLink(presenter, XamlTypes.FindMember(typeof(ContentPresenter), "Content"), ContentProperty));
                }
                if (presenter.ReadLocalValue(ContentPresenter.ContentTemplateProperty) == DependencyProperty.UnsetValue)
                {
                    AddTemplateBinding(new TemplateBindingLink(presenter, XamlTypes.FindMember(typeof(ContentPresenter), "ContentTemplate"), ContentTemplateProperty));
                }
            }
        }

        private static IEnumerable<ContentPresenter> Presenters(UIElement element)
        {
            if (element is ContentPresenter presenter)
            {
                return new[] { presenter };
            }
            if (element == null || element is Control)
            {
                return Enumerable.Empty<ContentPresenter>();
            }
            return element.VisualChildren.SelectMany(Presenters).ToList();
        }

        private static void ContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ContentControl)d;
            control.RemoveVisualChild(e.OldValue as UIElement);
            // The element becomes this control's own visual child even when a template is applied;
            // in Silverlight content enters the tree only through the template's ContentPresenter.
            control.AddVisualChild(e.NewValue as UIElement);
            control.OnContentChanged(e.OldValue, e.NewValue);
        }
    }

    /// <summary>
    /// Shows content in a template: an element as its child, other content through ContentTemplate (the
    /// content as the new tree's DataContext), else as a TextBlock with the content's text.
    /// </summary>
    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata(Changed));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter), new PropertyMetadata(Changed));

        private UIElement _child;

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _child != null && _child.VisualParent == this ? new[] { _child } : Enumerable.Empty<UIElement>(); }
        }

        private static void Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var presenter = (ContentPresenter)d;
            var content = presenter.Content;
            presenter.RemoveVisualChild(presenter._child);
            presenter._child = content as UIElement;
            if (presenter._child == null && content != null)
            {
                var tree = presenter.ContentTemplate?.LoadContent() as FrameworkElement;
                if (tree != null)
                {
                    tree.DataContext = content;
                }
                presenter._child = tree ?? (UIElement)new TextBlock { Text = content.ToString() };
            }
            presenter.AddVisualChild(presenter._child);
        }
    }
}
