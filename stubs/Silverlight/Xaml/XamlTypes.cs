// Stand-in for the Silverlight runtime's XAML parser: maps an element's xmlns and name to a CLR type, and
// an attribute to the property, attached property or event it names.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    /// <summary>
    /// A property as the XAML reader sees it: a CLR property, a dependency property, or an attached
    /// property's static Get/Set pair, with the type of its value.
    /// </summary>
    internal sealed class XamlMember
    {
        public string Name { get; set; }
        public Type Type { get; set; }
        public PropertyInfo Property { get; set; }
        public DependencyProperty Dependency { get; set; }
        public MethodInfo AttachedGetter { get; set; }
        public MethodInfo AttachedSetter { get; set; }

        public bool CanWrite
        {
            get { return (Property != null && Property.GetSetMethod() != null) || Dependency != null || AttachedSetter != null; }
        }

        public object GetValue(object target)
        {
            if (Property != null && Property.GetGetMethod() != null)
            {
                return Property.GetValue(target);
            }
            if (AttachedGetter != null)
            {
                return AttachedGetter.Invoke(null, new[] { target });
            }
            if (Dependency != null && target is DependencyObject d)
            {
                return d.GetValue(Dependency);
            }
            return null;
        }

        public void SetValue(object target, object value)
        {
            value = XamlValues.Coerce(value, Type);
            // The CLR setter is tried before the dependency property, so any code in the property
            // wrapper runs while XAML loads; Silverlight's XAML parser sets a dependency property
            // directly and does not call the wrapper.
            if (Property != null && Property.GetSetMethod() != null)
            {
                Property.SetValue(target, value);
            }
            else if (AttachedSetter != null)
            {
                AttachedSetter.Invoke(null, new[] { target, value });
            }
            else if (Dependency != null && target is DependencyObject d)
            {
                d.SetValue(Dependency, value);
            }
            else
            {
                throw new XamlParseException("The property '" + Name + "' of " + target.GetType().Name + " cannot be set.");
            }
        }
    }

    internal static class XamlTypes
    {
        internal const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        internal const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        internal const string MarkupCompatibilityNamespace = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        internal const string BlendNamespace = "http://schemas.microsoft.com/expression/blend/2008";

        /// <summary>
        /// The xmlns URIs of Silverlight's core, SDK and Toolkit, and the CLR namespaces whose types they hold.
        /// </summary>
        private static readonly Dictionary<string, string[]> KnownXmlns = new Dictionary<string, string[]>
        {
            {
                PresentationNamespace, new[]
                {
                    "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Documents",
                    "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Shapes",
                    "System.Windows.Data", "System.Windows.Input", "System.Windows.Markup", "System.Windows.Media.Effects",
                }
            },
            { "http://schemas.microsoft.com/client/2007", null },
            { "http://schemas.microsoft.com/winfx/2006/xaml/presentation/sdk", new[] { "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Data" } },
            { "http://schemas.microsoft.com/winfx/2006/xaml/presentation/toolkit", new[] { "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Controls.Theming", "System.Windows.Controls.DataVisualization.Charting" } },
            { "http://schemas.microsoft.com/expression/2010/interactivity", new[] { "System.Windows.Interactivity" } },
        };

        private static readonly ConcurrentDictionary<string, Type> _types = new ConcurrentDictionary<string, Type>();
        private static readonly ConcurrentDictionary<string, XamlMember> _members = new ConcurrentDictionary<string, XamlMember>();

        internal static Assembly SilverlightAssembly
        {
            get { return typeof(UIElement).Assembly; }
        }

        /// <summary>
        /// The type an element of that xmlns and name stands for; local is the assembly a clr-namespace
        /// without assembly= refers to.
        /// </summary>
        internal static Type ResolveType(string xmlns, string name, Assembly local)
        {
            string key = xmlns + "|" + name + "|" + (xmlns.StartsWith("clr-namespace:", StringComparison.Ordinal) ? local?.FullName : null);
            var type = _types.GetOrAdd(key, _ => FindType(xmlns, name, local));
            if (type == null)
            {
                _types.TryRemove(key, out _);
                throw new XamlParseException("The type '" + name + "' of xmlns '" + xmlns + "' is not known.");
            }
            return type;
        }

        private static Type FindType(string xmlns, string name, Assembly local)
        {
            if (xmlns == XamlNamespace)
            {
                switch (name)
                {
                    case "String": return typeof(string);
                    case "Double": return typeof(double);
                    case "Int32": return typeof(int);
                    case "Boolean": return typeof(bool);
                    case "Object": return typeof(object);
                }
                return null;
            }
            if (KnownXmlns.TryGetValue(xmlns, out var namespaces))
            {
                namespaces = namespaces ?? KnownXmlns[PresentationNamespace];
                foreach (var assembly in new[] { SilverlightAssembly }.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => a != SilverlightAssembly && !a.IsDynamic)))
                {
                    foreach (var ns in namespaces)
                    {
                        var type = assembly.GetType(ns + "." + name);
                        if (type != null && type.IsPublic)
                        {
                            return type;
                        }
                    }
                }
                return null;
            }
            if (xmlns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                string ns = null;
                string assemblyName = null;
                foreach (var part in xmlns.Substring("clr-namespace:".Length).Split(';'))
                {
                    if (ns == null)
                    {
                        ns = part.Trim();
                    }
                    else if (part.Trim().StartsWith("assembly=", StringComparison.Ordinal))
                    {
                        assemblyName = part.Trim().Substring("assembly=".Length).Trim();
                    }
                }
                string fullName = ns + "." + name;
                var assembly = string.IsNullOrEmpty(assemblyName) ? local : LoadAssembly(assemblyName);
                var type = assembly?.GetType(fullName);
                // When the named or local assembly lacks the type, every loaded non-dynamic
                // assembly is searched for the same full name, so a clr-namespace lookup can
                // succeed here where Silverlight would report the type as unknown.
                return type ?? AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
            }
            return null;
        }

        internal static Assembly LoadAssembly(string name)
        {
            if (name == "mscorlib" || name == "System.Runtime" || name == "System")
            {
                return typeof(object).Assembly;
            }
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.Load(new AssemblyName(name));
        }

        /// <summary>
        /// A type named "prefix:Name" or "Name" (default xmlns) in the scope of the element.
        /// </summary>
        internal static Type ResolveTypeName(string qualifiedName, XElement scope, Assembly local)
        {
            qualifiedName = qualifiedName.Trim();
            int colon = qualifiedName.IndexOf(':');
            var ns = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(qualifiedName.Substring(0, colon));
            if (ns == null)
            {
                throw new XamlParseException("The prefix of '" + qualifiedName + "' is not declared.");
            }
            return ResolveType(ns.NamespaceName, qualifiedName.Substring(colon + 1), local);
        }

        /// <summary>
        /// The property of that name on the type: its CLR property (the most derived one) and its
        /// dependency property, if any; null when it has neither.
        /// </summary>
        internal static XamlMember FindMember(Type type, string name)
        {
            return _members.GetOrAdd(type.AssemblyQualifiedName + "|" + name, _ =>
            {
                PropertyInfo property = null;
                for (var t = type; t != null && property == null; t = t.BaseType)
                {
                    property = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
                }
                var dp = DependencyProperty.Find(type, name);
                if (property == null && dp == null)
                {
                    return null;
                }
                return new XamlMember { Name = name, Property = property, Dependency = dp, Type = property?.PropertyType ?? dp.PropertyType };
            });
        }

        /// <summary>
        /// The attached property Owner.Name: the owner's static GetName/SetName, or its dependency property.
        /// </summary>
        internal static XamlMember FindAttached(Type owner, string name)
        {
            return _members.GetOrAdd(owner.AssemblyQualifiedName + "|attached|" + name, _ =>
            {
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
                var setter = owner.GetMethods(flags).FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2);
                var getter = owner.GetMethods(flags).FirstOrDefault(m => m.Name == "Get" + name && m.GetParameters().Length == 1);
                var dp = DependencyProperty.Find(owner, name);
                if (setter == null && getter == null && dp == null)
                {
                    return null;
                }
                var type = setter?.GetParameters()[1].ParameterType ?? getter?.ReturnType ?? dp.PropertyType;
                return new XamlMember { Name = owner.Name + "." + name, AttachedGetter = getter, AttachedSetter = setter, Dependency = dp, Type = type };
            });
        }

        internal static EventInfo FindEvent(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var e = t.GetEvents(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).FirstOrDefault(ev => ev.Name == name);
                if (e != null)
                {
                    return e;
                }
            }
            return null;
        }

        /// <summary>
        /// The name of the type's content property ([ContentProperty]); Style's setters where the
        /// stand-in's Style carries no attribute.
        /// </summary>
        internal static string ContentPropertyName(Type type)
        {
            var attribute = (ContentPropertyAttribute)Attribute.GetCustomAttribute(type, typeof(ContentPropertyAttribute), true);
            if (attribute != null)
            {
                return attribute.Name;
            }
            if (typeof(Style).IsAssignableFrom(type))
            {
                return "Setters";
            }
            return null;
        }
    }
}
