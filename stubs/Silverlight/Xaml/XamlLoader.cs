// Stand-in for the Silverlight runtime's XAML parser: reads a XAML document into stand-in objects.
// Element to type through its xmlns, attribute to property by plain conversion, attached properties,
// content property, collections and dictionaries, property elements, x:Name into the root's name
// scope, x:Key resources, event attributes hooked to the component's methods, and the markup
// extensions StaticResource, x:Null, TemplateBinding and Binding. Templates keep their XAML and are
// read again each time they are applied.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    /// <summary>
    /// What a template keeps from where it was written, for reading its content later.
    /// </summary>
    internal sealed class XamlTemplateContext
    {
        public object Component { get; set; }
        public Assembly LocalAssembly { get; set; }
        public List<object> Scopes { get; set; }
        public HashSet<string> Ignorable { get; set; }
    }

    internal sealed class XamlLoader
    {
        /// <summary>
        /// Returned by a markup extension whose value is not assigned now (Binding, TemplateBinding).
        /// </summary>
        private static readonly object Skip = new object();

        private static readonly Dictionary<Assembly, ResourceDictionary> _themes = new Dictionary<Assembly, ResourceDictionary>();

        private readonly object _component;
        private readonly Assembly _localAssembly;
        private readonly Dictionary<string, object> _names = new Dictionary<string, object>();
        private readonly List<object> _stack = new List<object>();
        private readonly List<object> _outerScopes;
        private readonly DependencyObject _templatedParent;
        private readonly List<TemplateBindingLink> _templateBindings = new List<TemplateBindingLink>();
        private HashSet<string> _ignorable;

        private XamlLoader(object component, Assembly localAssembly, List<object> outerScopes, DependencyObject templatedParent, HashSet<string> ignorable)
        {
            _component = component;
            _localAssembly = localAssembly;
            _outerScopes = outerScopes ?? new List<object>();
            _templatedParent = templatedParent;
            _ignorable = ignorable;
        }

        #region entry points

        /// <summary>
        /// Reads the page at the URI into the existing component (Application.LoadComponent).
        /// </summary>
        internal static void LoadComponent(object component, Uri uri)
        {
            var assembly = component.GetType().Assembly;
            var document = Open(uri, assembly);
            var loader = new XamlLoader(component, ResourceAssembly(uri, assembly), null, null, null);
            loader.ReadRoot(document.Root, component);
            if (component is FrameworkElement fe)
            {
                fe.NameScope = loader._names;
            }
        }

        /// <summary>
        /// A new tree from the text (XamlReader.Load); clr-namespace without assembly= means the application's.
        /// </summary>
        internal static object Load(string xaml)
        {
            XDocument document;
            try
            {
                document = XDocument.Parse(xaml, LoadOptions.SetLineInfo);
            }
            catch (XmlException ex)
            {
                throw new XamlParseException(ex.Message, ex);
            }
            var loader = new XamlLoader(null, Application.Current?.GetType().Assembly, null, null, null);
            var root = loader.ReadRoot(document.Root, null);
            if (root is FrameworkElement fe)
            {
                fe.NameScope = loader._names;
            }
            return root;
        }

        internal static DependencyObject Instantiate(FrameworkTemplate template, DependencyObject templatedParent, out Dictionary<string, object> names, out List<TemplateBindingLink> templateBindings)
        {
            var context = template.Context;
            var loader = new XamlLoader(context.Component, context.LocalAssembly, context.Scopes, templatedParent, context.Ignorable);
            var root = loader.ReadElement(template.Xaml, null);
            if (root is FrameworkElement fe)
            {
                fe.NameScope = loader._names;
            }
            names = loader._names;
            templateBindings = loader._templateBindings;
            return root as DependencyObject;
        }

        /// <summary>
        /// The assembly's Themes/generic.xaml read once, or null when it has none.
        /// </summary>
        internal static ResourceDictionary GetThemeDictionary(Assembly assembly)
        {
            lock (_themes)
            {
                if (!_themes.TryGetValue(assembly, out var dictionary))
                {
                    var stream = ResourceLocator.Open(new Uri("Themes/generic.xaml", UriKind.Relative), assembly);
                    if (stream != null)
                    {
                        using (stream)
                        {
                            var loader = new XamlLoader(null, assembly, null, null, null);
                            dictionary = loader.ReadRoot(XDocument.Load(stream, LoadOptions.SetLineInfo).Root, null) as ResourceDictionary;
                        }
                    }
                    _themes[assembly] = dictionary;
                }
                return dictionary;
            }
        }

        private static XDocument Open(Uri uri, Assembly relativeTo)
        {
            var stream = ResourceLocator.Open(uri, relativeTo);
            if (stream == null)
            {
                throw new XamlParseException("No embedded XAML at '" + uri.OriginalString + "'.");
            }
            using (stream)
            {
                try
                {
                    return XDocument.Load(stream, LoadOptions.SetLineInfo);
                }
                catch (XmlException ex)
                {
                    throw new XamlParseException(uri.OriginalString + ": " + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// The assembly "/Name;component/..." names, else the one given.
        /// </summary>
        private static Assembly ResourceAssembly(Uri uri, Assembly fallback)
        {
            string path = uri.OriginalString;
            int component = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (component < 0)
            {
                return fallback;
            }
            string name = path.Substring(0, component).TrimStart('/');
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? fallback;
        }

        #endregion

        #region elements

        private object ReadRoot(XElement root, object instance)
        {
            _ignorable = IgnorableNamespaces(root);
            if (instance != null)
            {
                var type = ResolveElementType(root);
                if (!type.IsInstanceOfType(instance))
                {
                    throw Error(root, "The root element " + type.Name + " does not match " + instance.GetType().Name + ".");
                }
            }
            return ReadElement(root, instance);
        }

        /// <summary>
        /// Builds the object of an element (or fills the given one): name, attributes, then children.
        /// </summary>
        private object ReadElement(XElement element, object instance)
        {
            try
            {
                if (instance == null)
                {
                    var type = ResolveElementType(element);
                    if (typeof(FrameworkTemplate).IsAssignableFrom(type))
                    {
                        return ReadTemplate(element, type);
                    }
                    if (type.IsValueType || type == typeof(string))
                    {
                        return XamlValues.Convert(element.Value, type, s => XamlTypes.ResolveTypeName(s, element, _localAssembly));
                    }
                    // Non-public constructors are accepted here, while the Silverlight parser
                    // needs a public parameterless one.
                    instance = Activator.CreateInstance(type, true);
                }
                if (instance is Storyboard storyboard)
                {
                    storyboard.NameScope = _names;
                }
                _stack.Add(instance);
                try
                {
                    string name = (string)element.Attribute(XName.Get("Name", XamlTypes.XamlNamespace));
                    if (name != null)
                    {
                        Register(name, instance);
                    }
                    foreach (var attribute in element.Attributes().OrderBy(a => instance is Setter && a.Name.LocalName == "Property" ? 0 : 1))
                    {
                        ApplyAttribute(instance, attribute, element);
                    }
                    if (instance is ResourceDictionary dictionary && dictionary.Source != null)
                    {
                        ReadSource(dictionary);
                    }
                    foreach (var node in element.Nodes())
                    {
                        if (node is XElement child)
                        {
                            if (_ignorable.Contains(child.Name.NamespaceName))
                            {
                                continue;
                            }
                            if (child.Name.LocalName.Contains("."))
                            {
                                ReadPropertyElement(instance, child);
                            }
                            else
                            {
                                AddContent(instance, ReadElement(child, null), child);
                            }
                        }
                        else if (node is XText text && !string.IsNullOrWhiteSpace(text.Value))
                        {
                            AddContent(instance, text.Value.Trim(), element);
                        }
                    }
                }
                finally
                {
                    _stack.RemoveAt(_stack.Count - 1);
                }
                return instance;
            }
            catch (XamlParseException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw Error(element, ex.InnerException?.Message ?? ex.Message, ex);
            }
        }

        private Type ResolveElementType(XElement element)
        {
            return XamlTypes.ResolveType(element.Name.NamespaceName, element.Name.LocalName, _localAssembly);
        }

        /// <summary>
        /// A template keeps its content element and the context it was written in; its content is read
        /// when the template is applied.
        /// </summary>
        private object ReadTemplate(XElement element, Type type)
        {
            var template = (FrameworkTemplate)Activator.CreateInstance(type, true);
            _stack.Add(template);
            try
            {
                string name = (string)element.Attribute(XName.Get("Name", XamlTypes.XamlNamespace));
                if (name != null)
                {
                    Register(name, template);
                }
                foreach (var attribute in element.Attributes())
                {
                    ApplyAttribute(template, attribute, element);
                }
            }
            finally
            {
                _stack.RemoveAt(_stack.Count - 1);
            }
            template.Xaml = element.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains(".") && !_ignorable.Contains(e.Name.NamespaceName));
            var scopes = Enumerable.Reverse(_stack).Concat(_outerScopes).ToList();
            if (_templatedParent != null)
            {
                scopes.Add(_templatedParent);
            }
            template.Context = new XamlTemplateContext { Component = _component, LocalAssembly = _localAssembly, Scopes = scopes, Ignorable = _ignorable };
            return template;
        }

        /// <summary>
        /// &lt;Owner.Property&gt;: the children set the property, or are added to the collection it holds.
        /// </summary>
        private void ReadPropertyElement(object instance, XElement element)
        {
            string local = element.Name.LocalName;
            int dot = local.LastIndexOf('.');
            var owner = XamlTypes.ResolveType(element.Name.NamespaceName, local.Substring(0, dot), _localAssembly);
            string propertyName = local.Substring(dot + 1);
            var member = owner.IsInstanceOfType(instance) ? XamlTypes.FindMember(instance.GetType(), propertyName) : XamlTypes.FindAttached(owner, propertyName);
            if (member == null)
            {
                throw Error(element, "Unknown property '" + local + "' on " + instance.GetType().Name + ".");
            }
            var children = element.Elements().Where(e => !_ignorable.Contains(e.Name.NamespaceName)).ToList();
            if (children.Count == 0)
            {
                string text = element.Value.Trim();
                if (text.Length > 0)
                {
                    SetFromText(instance, member, text, element);
                }
                return;
            }
            foreach (var child in children)
            {
                var value = ReadElement(child, null);
                if (instance is Setter setter && member.Name == "Value" && setter.Property != null)
                {
                    value = XamlValues.Coerce(value, setter.Property.PropertyType);
                }
                AddToMember(instance, member, value, child);
            }
        }

        /// <summary>
        /// A child element or text of an object element: to its content property, or into the object
        /// itself when it is a collection or dictionary.
        /// </summary>
        private void AddContent(object instance, object value, XElement source)
        {
            string contentName = XamlTypes.ContentPropertyName(instance.GetType());
            if (contentName == null)
            {
                if (instance is IDictionary dictionary)
                {
                    dictionary[KeyOf(source, value)] = value;
                    return;
                }
                if (instance is IList list)
                {
                    list.Add(value);
                    return;
                }
                throw Error(source, instance.GetType().Name + " takes no content.");
            }
            var member = XamlTypes.FindMember(instance.GetType(), contentName);
            if (member == null)
            {
                throw Error(source, "The content property '" + contentName + "' of " + instance.GetType().Name + " is not found.");
            }
            AddToMember(instance, member, value, source);
        }

        /// <summary>
        /// Sets the property to the value, or adds the value to the collection or dictionary the
        /// property holds (made when the property is empty).
        /// </summary>
        private void AddToMember(object instance, XamlMember member, object value, XElement source)
        {
            bool assignable = value == null || member.Type.IsInstanceOfType(value) || value is string && !typeof(IEnumerable).IsAssignableFrom(member.Type);
            if (member.CanWrite && assignable)
            {
                member.SetValue(instance, value);
                return;
            }
            var current = member.GetValue(instance);
            if (current == null && member.CanWrite && !member.Type.IsAbstract && !member.Type.IsInterface && (typeof(IList).IsAssignableFrom(member.Type) || typeof(IDictionary).IsAssignableFrom(member.Type)))
            {
                current = Activator.CreateInstance(member.Type, true);
                member.SetValue(instance, current);
            }
            if (current is IDictionary dictionary)
            {
                dictionary[KeyOf(source, value)] = value;
            }
            else if (current is IList list)
            {
                var addText = value is string ? current.GetType().GetMethod("Add", new[] { typeof(string) }) : null;
                if (addText != null)
                {
                    addText.Invoke(current, new[] { value });
                }
                else
                {
                    list.Add(value);
                }
            }
            else
            {
                throw Error(source, "Cannot put " + (value?.GetType().Name ?? "null") + " into the property '" + member.Name + "' of " + instance.GetType().Name + ".");
            }
        }

        /// <summary>
        /// A resource's key: x:Key, else x:Name, else a style's or template's TargetType.
        /// </summary>
        private object KeyOf(XElement element, object value)
        {
            var key = (string)element.Attribute(XName.Get("Key", XamlTypes.XamlNamespace)) ?? (string)element.Attribute(XName.Get("Name", XamlTypes.XamlNamespace));
            if (key != null)
            {
                return key;
            }
            if (value is Style style && style.TargetType != null)
            {
                return style.TargetType;
            }
            if (value is ControlTemplate template && template.TargetType != null)
            {
                return template.TargetType;
            }
            throw Error(element, "A resource has no x:Key.");
        }

        private void Register(string name, object instance)
        {
            if (instance is FrameworkElement fe && (instance != _component || string.IsNullOrEmpty(fe.Name)))
            {
                fe.Name = name;
            }
            // A repeated name overwrites the earlier entry here. Silverlight's parser rejects a
            // second element with the same name in one name scope.
            _names[name] = instance;
        }

        /// <summary>
        /// Reads the dictionary's Source (another embedded XAML whose root is a ResourceDictionary) into it.
        /// </summary>
        private void ReadSource(ResourceDictionary dictionary)
        {
            var document = Open(dictionary.Source, _localAssembly);
            var loader = new XamlLoader(null, ResourceAssembly(dictionary.Source, _localAssembly), null, null, null);
            loader.ReadRoot(document.Root, dictionary);
        }

        #endregion

        #region attributes

        private void ApplyAttribute(object instance, XAttribute attribute, XElement element)
        {
            if (attribute.IsNamespaceDeclaration)
            {
                return;
            }
            string ns = attribute.Name.NamespaceName;
            string local = attribute.Name.LocalName;
            if (ns == XamlTypes.XamlNamespace || _ignorable.Contains(ns))
            {
                return;
            }
            var type = instance.GetType();
            XamlMember member;
            int dot = local.LastIndexOf('.');
            if (dot > 0)
            {
                var owner = XamlTypes.ResolveType(ns.Length == 0 ? element.GetDefaultNamespace().NamespaceName : ns, local.Substring(0, dot), _localAssembly);
                string propertyName = local.Substring(dot + 1);
                member = owner.IsAssignableFrom(type) ? XamlTypes.FindMember(type, propertyName) : XamlTypes.FindAttached(owner, propertyName);
            }
            else
            {
                var e = XamlTypes.FindEvent(type, local);
                if (e != null)
                {
                    HookEvent(instance, e, attribute.Value.Trim(), element);
                    return;
                }
                member = XamlTypes.FindMember(type, local);
                if (local == "Name" && ns.Length == 0 && member != null)
                {
                    Register(attribute.Value, instance);
                    if (!(instance is FrameworkElement))
                    {
                        member.SetValue(instance, attribute.Value);
                    }
                    return;
                }
            }
            if (member == null)
            {
                throw Error(element, "Unknown property '" + local + "' on " + type.Name + ".");
            }
            SetFromText(instance, member, attribute.Value, element);
        }

        /// <summary>
        /// Sets a property from attribute text: a markup extension's value, or the text converted.
        /// </summary>
        private void SetFromText(object instance, XamlMember member, string text, XElement element)
        {
            object value;
            if (text.StartsWith("{}", StringComparison.Ordinal))
            {
                value = text.Substring(2);
            }
            else if (text.StartsWith("{", StringComparison.Ordinal))
            {
                value = ProvideValue(XamlMarkup.Parse(text), instance, member, element);
                if (value == Skip)
                {
                    return;
                }
                member.SetValue(instance, value);
                return;
            }
            else
            {
                value = text;
            }
            var setter = instance as Setter;
            if (setter != null && member.Name == "Property")
            {
                setter.Property = ResolveDependencyProperty((string)value, element);
                return;
            }
            var type = setter != null && member.Name == "Value" && setter.Property != null ? setter.Property.PropertyType : member.Type;
            var converted = XamlValues.Convert((string)value, type, s => XamlTypes.ResolveTypeName(s, element, _localAssembly));
            if (setter != null && member.Name == "Value")
            {
                setter.Value = converted;
                return;
            }
            member.SetValue(instance, converted);
        }

        /// <summary>
        /// Setter.Property: "Name" of the style's TargetType, or "Owner.Name"; null when the stand-in's
        /// type has no dependency property of that name (the setter then sets nothing).
        /// </summary>
        private DependencyProperty ResolveDependencyProperty(string text, XElement element)
        {
            text = text.Trim();
            int dot = text.LastIndexOf('.');
            if (dot > 0)
            {
                var owner = XamlTypes.ResolveTypeName(text.Substring(0, dot), element, _localAssembly);
                return DependencyProperty.Find(owner, text.Substring(dot + 1));
            }
            var style = Enumerable.Reverse(_stack).OfType<Style>().FirstOrDefault();
            return style?.TargetType == null ? null : DependencyProperty.Find(style.TargetType, text);
        }

        /// <summary>
        /// Hooks the event to the component's method of that name (any access level).
        /// </summary>
        private void HookEvent(object instance, EventInfo e, string handlerName, XElement element)
        {
            if (_component == null)
            {
                throw Error(element, "The event handler '" + handlerName + "' has no component to be found on.");
            }
            for (var t = _component.GetType(); t != null; t = t.BaseType)
            {
                foreach (var method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(m => m.Name == handlerName))
                {
                    var handler = Delegate.CreateDelegate(e.EventHandlerType, _component, method, false);
                    if (handler != null)
                    {
                        e.AddEventHandler(instance, handler);
                        return;
                    }
                }
            }
            throw Error(element, "No method '" + handlerName + "' on " + _component.GetType().Name + " fits the event " + e.Name + ".");
        }

        #endregion

        #region markup extensions

        private object ProvideValue(XamlMarkup markup, object target, XamlMember member, XElement element)
        {
            switch (markup.Name)
            {
                case "StaticResource":
                    return FindResource(markup.Argument("ResourceKey"), element);
                case "x:Null":
                case "Null":
                    return null;
                case "TemplateBinding":
                    BindToTemplatedParent(target, member, markup.Argument("Property"));
                    return Skip;
                case "Binding":
                    XamlBinding.Attach(ReadBinding(markup, element), target, member, Enumerable.Reverse(_stack).OfType<FrameworkElement>().FirstOrDefault(), _templatedParent);
                    return Skip;
                case "RelativeSource":
                    // This stub returns only the mode text, not a RelativeSource object as
                    // Silverlight does.
                    return markup.Argument("Mode");
            }
            throw Error(element, "The markup extension '" + markup.Name + "' is not known.");
        }

        private XamlBinding ReadBinding(XamlMarkup markup, XElement element)
        {
            var binding = new XamlBinding { Path = markup.Argument("Path") };
            foreach (var pair in markup.Named)
            {
                object value = pair.Value.StartsWith("{", StringComparison.Ordinal) ? ProvideValue(XamlMarkup.Parse(pair.Value), null, null, element) : pair.Value;
                // Named arguments not listed here, Mode among them, are dropped without error.
                // Silverlight's parser sets Mode and the other Binding properties, and it rejects
                // names that Binding lacks.
                switch (pair.Key)
                {
                    case "ElementName": binding.ElementName = (string)value; break;
                    case "RelativeSource": binding.RelativeSource = value as string; break;
                    case "Source": binding.Source = value; break;
                    case "Converter": binding.Converter = value; break;
                    case "ConverterParameter": binding.ConverterParameter = value; break;
                    case "StringFormat": binding.StringFormat = value as string; break;
                    case "FallbackValue": binding.FallbackValue = value; break;
                    case "TargetNullValue": binding.TargetNullValue = value; break;
                }
            }
            return binding;
        }

        /// <summary>
        /// {StaticResource key}: the resources of the objects being read (innermost first), those around
        /// the template being applied, then the application's.
        /// </summary>
        private object FindResource(string key, XElement element)
        {
            foreach (var holder in Enumerable.Reverse(_stack).Concat(_outerScopes))
            {
                var dictionary = holder is ResourceDictionary d ? d : holder is FrameworkElement fe ? fe.Resources : holder is Application app ? app.Resources : null;
                if (dictionary != null && dictionary.Contains(key))
                {
                    return dictionary[key];
                }
            }
            for (var parent = (_templatedParent as UIElement)?.VisualParent; parent != null; parent = (parent as UIElement)?.VisualParent)
            {
                if (parent is FrameworkElement fe && fe.Resources.Contains(key))
                {
                    return fe.Resources[key];
                }
            }
            var resources = Application.Current?.Resources;
            if (resources != null && resources.Contains(key))
            {
                return resources[key];
            }
            throw Error(element, "Cannot find a resource with the key '" + key + "'.");
        }

        /// <summary>
        /// {TemplateBinding Property}: the templated parent's value now, and again each time it changes.
        /// </summary>
        private void BindToTemplatedParent(object target, XamlMember member, string property)
        {
            if (_templatedParent == null || target == null || property == null)
            {
                return;
            }
            var source = DependencyProperty.Find(_templatedParent.GetType(), property.Trim());
            if (source == null)
            {
                var clr = XamlTypes.FindMember(_templatedParent.GetType(), property.Trim());
                if (clr != null)
                {
                    new TemplateBindingLink(target, member, null).Apply(clr.GetValue(_templatedParent));
                }
                return;
            }
            var link = new TemplateBindingLink(target, member, source);
            _templateBindings.Add(link);
            link.Apply(_templatedParent.GetValue(source));
        }

        #endregion

        private static HashSet<string> IgnorableNamespaces(XElement root)
        {
            // This stub skips the Blend namespace even when mc:Ignorable does not list its prefix.
            // Silverlight's parser skips only the namespaces that the root declares ignorable.
            var result = new HashSet<string> { XamlTypes.MarkupCompatibilityNamespace, XamlTypes.BlendNamespace };
            string prefixes = (string)root.Attribute(XName.Get("Ignorable", XamlTypes.MarkupCompatibilityNamespace));
            foreach (var prefix in (prefixes ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var ns = root.GetNamespaceOfPrefix(prefix);
                if (ns != null)
                {
                    result.Add(ns.NamespaceName);
                }
            }
            return result;
        }

        private static XamlParseException Error(XObject node, string message, Exception inner = null)
        {
            var info = (IXmlLineInfo)node;
            string where = info.HasLineInfo() ? " (line " + info.LineNumber + ", position " + info.LinePosition + ")" : string.Empty;
            // The line and position go only into the message text here. The runtime's parser
            // reports them in XamlParseException's LineNumber and LinePosition.
            return new XamlParseException(message + where, inner);
        }
    }
}
