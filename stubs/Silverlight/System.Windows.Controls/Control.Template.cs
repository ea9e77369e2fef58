// Stand-in for the Silverlight runtime (System.Windows.Controls): the template part of Control. The
// template is the control's Template, else the Template setter of its default style (the style whose
// TargetType is DefaultStyleKey in Themes/generic.xaml of that type's assembly). It is applied once,
// by ApplyTemplate or when the control joins the live tree, with a name scope of its own.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    public abstract partial class Control
    {
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), new PropertyMetadata(OnTemplateChanged));

        private UIElement _templateRoot;
        private Dictionary<string, object> _templateNames;
        private List<TemplateBindingLink> _templateBindings;
        private bool _templateApplied;
        private bool _defaultStyleApplied;

        public ControlTemplate Template
        {
            get { return (ControlTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }

        /// <summary>
        /// The type whose default style (in its assembly's Themes/generic.xaml) the control takes.
        /// </summary>
        protected object DefaultStyleKey { get; set; }

        /// <summary>
        /// The root of the applied template, if any.
        /// </summary>
        internal UIElement TemplateRoot
        {
            get { return _templateRoot; }
        }

        /// <summary>
        /// Applies the template if it is not applied yet: the default style's setters first (where the
        /// control has no value), then a new tree from the template linked as the control's child, then
        /// OnApplyTemplate. False when there is no template or it was applied before.
        /// </summary>
        public bool ApplyTemplate()
        {
            ApplyDefaultStyle();
            if (_templateApplied)
            {
                return false;
            }
            var template = Template;
            if (template == null)
            {
                return false;
            }
            _templateApplied = true;
            _templateRoot = template.Instantiate(this, out _templateNames, out _templateBindings) as UIElement;
            OnTemplateInstantiated(_templateRoot);
            OnApplyTemplate();
            AddVisualChild(_templateRoot);
            return true;
        }

        public virtual void OnApplyTemplate()
        {
        }

        /// <summary>
        /// The element of that name in the applied template, else null.
        /// </summary>
        protected DependencyObject GetTemplateChild(string childName)
        {
            object found = null;
            _templateNames?.TryGetValue(childName, out found);
            return found as DependencyObject;
        }

        /// <summary>
        /// Makes a template element's property follow one of this control's, from now on.
        /// </summary>
        internal void AddTemplateBinding(TemplateBindingLink link)
        {
            (_templateBindings ?? (_templateBindings = new List<TemplateBindingLink>())).Add(link);
            link.Apply(GetValue(link.Source));
        }

        /// <summary>
        /// Called with the new template tree before OnApplyTemplate (ContentControl links its presenter).
        /// </summary>
        internal virtual void OnTemplateInstantiated(UIElement root)
        {
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _templateRoot == null ? Enumerable.Empty<UIElement>() : new[] { _templateRoot }; }
        }

        internal override void OnLoaded()
        {
            ApplyTemplate();
            base.OnLoaded();
        }

        /// <summary>
        /// Passes a changed value on to the template elements that have a TemplateBinding to it.
        /// </summary>
        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (_templateBindings != null)
            {
                foreach (var link in _templateBindings.Where(l => l.Source == e.Property).ToList())
                {
                    link.Apply(e.NewValue);
                }
            }
        }

        /// <summary>
        /// The default style's setters give the values the control has not set itself.
        /// </summary>
        private void ApplyDefaultStyle()
        {
            if (_defaultStyleApplied)
            {
                return;
            }
            _defaultStyleApplied = true;
            var key = DefaultStyleKey as Type;
            var theme = key == null ? null : XamlLoader.GetThemeDictionary(key.Assembly);
            (theme?[key] as Style)?.ApplyTo(this);
        }

        private static void OnTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (Control)d;
            if (!control._templateApplied)
            {
                return;
            }
            control.RemoveVisualChild(control._templateRoot);
            control._templateRoot = null;
            control._templateNames = null;
            control._templateBindings = null;
            control._templateApplied = false;
            if (control.IsLoaded)
            {
                control.ApplyTemplate();
            }
        }
    }
}
