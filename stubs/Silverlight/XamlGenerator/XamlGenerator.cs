// Stand-in for the Silverlight build's XAML step (the .g.cs files its build made): for each .xaml page
// with an x:Class, the partial class gets its base type (the root element's type), one internal field
// per x:Name (typed by the element's type) and InitializeComponent, which loads the embedded page with
// Application.LoadComponent and then fills the fields with FindName.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.CodeAnalysis.Text;

namespace System.Windows.Build
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string MarkupCompatibilityNamespace = "http://schemas.openxmlformats.org/markup-compatibility/2006";

        /// <summary>
        /// The xmlns URIs whose types the Silverlight namespaces below hold (core, SDK, Toolkit): their
        /// elements get the bare type name, which the using directives resolve.
        /// </summary>
        private static readonly string[] SilverlightXmlns =
        {
            PresentationNamespace,
            "http://schemas.microsoft.com/winfx/2006/xaml/presentation/sdk",
            "http://schemas.microsoft.com/winfx/2006/xaml/presentation/toolkit",
            "http://schemas.microsoft.com/client/2007",
        };

        /// <summary>
        /// Other well-known xmlns URIs, each mapped to the one CLR namespace whose types it holds here.
        /// </summary>
        private static readonly Dictionary<string, string> MappedXmlns = new Dictionary<string, string>
        {
            { "http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity" },
        };

        private static readonly string[] SilverlightNamespaces =
        {
            "System.Windows",
            "System.Windows.Controls",
            "System.Windows.Controls.Primitives",
            "System.Windows.Documents",
            "System.Windows.Media",
            "System.Windows.Media.Animation",
            "System.Windows.Media.Imaging",
            "System.Windows.Shapes",
        };

        private static readonly DiagnosticDescriptor BadXaml = new DiagnosticDescriptor(
            "SLXAML001", "XAML page not read", "{0}: {1}", "Silverlight.Xaml", DiagnosticSeverity.Error, true);

        private static readonly DiagnosticDescriptor UnknownXmlns = new DiagnosticDescriptor(
            "SLXAML002", "Element of an unknown xmlns", "{0}: x:Name '{1}' is on an element of the unknown xmlns '{2}'; its field is typed object", "Silverlight.Xaml", DiagnosticSeverity.Warning, true);

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var pages = context.AdditionalTextsProvider
                .Where(file => file.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Combine(context.AnalyzerConfigOptionsProvider)
                .Select((pair, cancellationToken) => Generate(pair.Left, pair.Right, cancellationToken));

            context.RegisterSourceOutput(pages, (spc, page) =>
            {
                if (page.Error != null)
                {
                    spc.ReportDiagnostic(Diagnostic.Create(BadXaml, Location.None, page.Path, page.Error));
                }
                foreach (var warning in page.Warnings.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = warning.Split('\t');
                    spc.ReportDiagnostic(Diagnostic.Create(UnknownXmlns, Location.None, page.Path, parts[0], parts[1]));
                }
                if (page.Source != null)
                {
                    spc.AddSource(page.HintName, SourceText.From(page.Source, Encoding.UTF8));
                }
            });
        }

        /// <summary>
        /// What one page gives: the source to add (null when the page has no x:Class), or an error.
        /// </summary>
        private struct Page : IEquatable<Page>
        {
            public string Path;
            public string HintName;
            public string Source;
            public string Error;
            public string Warnings;

            public bool Equals(Page other)
            {
                return Path == other.Path && HintName == other.HintName && Source == other.Source && Error == other.Error && Warnings == other.Warnings;
            }

            public override bool Equals(object obj)
            {
                return obj is Page other && Equals(other);
            }

            public override int GetHashCode()
            {
                return (Path ?? string.Empty).GetHashCode() ^ (Source ?? string.Empty).GetHashCode();
            }
        }

        private sealed class NamedElement
        {
            public string Name;
            public string TypeName;
            public string Modifier;
        }

        private static Page Generate(AdditionalText file, AnalyzerConfigOptionsProvider optionsProvider, System.Threading.CancellationToken cancellationToken)
        {
            var options = optionsProvider.GetOptions(file);
            options.TryGetValue("build_metadata.AdditionalFiles.SilverlightPath", out var relativePath);
            optionsProvider.GlobalOptions.TryGetValue("build_property.AssemblyName", out var assemblyName);
            if (string.IsNullOrEmpty(relativePath))
            {
                relativePath = System.IO.Path.GetFileName(file.Path);
            }
            relativePath = relativePath.Replace('\\', '/').TrimStart('/');
            var page = new Page { Path = relativePath, Warnings = string.Empty };

            var text = file.GetText(cancellationToken);
            if (text == null)
            {
                return page;
            }
            XDocument document;
            try
            {
                document = XDocument.Parse(text.ToString(), LoadOptions.SetLineInfo);
            }
            catch (XmlException ex)
            {
                page.Error = ex.Message;
                return page;
            }

            var root = document.Root;
            var classAttribute = root.Attribute(XName.Get("Class", XamlNamespace));
            if (classAttribute == null)
            {
                return page;
            }
            string fullName = classAttribute.Value.Trim();
            int dot = fullName.LastIndexOf('.');
            string ns = dot > 0 ? fullName.Substring(0, dot) : null;
            string className = dot > 0 ? fullName.Substring(dot + 1) : fullName;
            string classModifier = (string)root.Attribute(XName.Get("ClassModifier", XamlNamespace));

            var warnings = new StringBuilder();
            var ignorable = IgnorableNamespaces(root);
            string baseType = TypeName(root, warnings, ignorable, null) ?? "global::System.Object";
            bool isApplication = baseType == "Application";

            var named = new List<NamedElement>();
            if (!isApplication)
            {
                CollectNames(root, named, warnings, ignorable);
            }

            var sb = new StringBuilder();
            sb.AppendLine("// <auto-generated>");
            sb.AppendLine("// Made by the XAML step of the Silverlight stand-in (stubs/Silverlight/XamlGenerator) from " + relativePath + ".");
            sb.AppendLine("// </auto-generated>");
            sb.AppendLine("#pragma warning disable");
            foreach (var u in SilverlightNamespaces)
            {
                sb.AppendLine("using " + u + ";");
            }
            sb.AppendLine();
            string indent = string.Empty;
            if (ns != null)
            {
                sb.AppendLine("namespace " + ns);
                sb.AppendLine("{");
                indent = "    ";
            }
            string modifier = classModifier == null ? string.Empty : (classModifier.Equals("Public", StringComparison.OrdinalIgnoreCase) ? "public " : "internal ");
            sb.AppendLine(indent + modifier + "partial class " + className + " : " + baseType);
            sb.AppendLine(indent + "{");
            foreach (var n in named)
            {
                sb.AppendLine(indent + "    " + n.Modifier + " " + n.TypeName + " " + Identifier(n.Name) + ";");
                sb.AppendLine();
            }
            sb.AppendLine(indent + "    private bool _contentLoaded;");
            sb.AppendLine();
            sb.AppendLine(indent + "    /// <summary>");
            sb.AppendLine(indent + "    /// Loads " + relativePath + " into this object and finds its named elements.");
            sb.AppendLine(indent + "    /// </summary>");
            sb.AppendLine(indent + "    [global::System.Diagnostics.DebuggerNonUserCode]");
            sb.AppendLine(indent + "    public void InitializeComponent()");
            sb.AppendLine(indent + "    {");
            sb.AppendLine(indent + "        if (_contentLoaded)");
            sb.AppendLine(indent + "        {");
            sb.AppendLine(indent + "            return;");
            sb.AppendLine(indent + "        }");
            sb.AppendLine(indent + "        _contentLoaded = true;");
            string uri = "/" + (assemblyName ?? string.Empty) + ";component/" + relativePath;
            sb.AppendLine(indent + "        global::System.Windows.Application.LoadComponent(this, new global::System.Uri(" + Literal(uri) + ", global::System.UriKind.Relative));");
            foreach (var n in named)
            {
                sb.AppendLine(indent + "        this." + Identifier(n.Name) + " = (" + n.TypeName + ")this.FindName(" + Literal(n.Name) + ");");
            }
            sb.AppendLine(indent + "    }");
            sb.AppendLine(indent + "}");
            if (ns != null)
            {
                sb.AppendLine("}");
            }

            page.HintName = relativePath.Replace('/', '_').Replace('\\', '_') + ".g.cs";
            page.Source = sb.ToString();
            page.Warnings = warnings.ToString();
            return page;
        }

        /// <summary>
        /// The named objects of the page, in document order; template content has its own name scope
        /// and gives no field.
        /// </summary>
        private static void CollectNames(XElement element, List<NamedElement> named, StringBuilder warnings, HashSet<string> ignorable)
        {
            if (ignorable.Contains(element.Name.NamespaceName))
            {
                return;
            }
            bool propertyElement = element.Name.LocalName.Contains(".");
            if (!propertyElement)
            {
                string name = (string)element.Attribute(XName.Get("Name", XamlNamespace)) ?? (string)element.Attribute("Name");
                if (!string.IsNullOrEmpty(name) && !named.Any(n => n.Name == name))
                {
                    string modifier = (string)element.Attribute(XName.Get("FieldModifier", XamlNamespace));
                    named.Add(new NamedElement
                    {
                        Name = name,
                        TypeName = TypeName(element, warnings, ignorable, name) ?? "object",
                        Modifier = modifier == null ? "internal" : modifier.ToLowerInvariant() == "public" ? "public" : modifier.ToLowerInvariant() == "private" ? "private" : "internal",
                    });
                }
                if (IsTemplate(element))
                {
                    return;
                }
            }
            foreach (var child in element.Elements())
            {
                CollectNames(child, named, warnings, ignorable);
            }
        }

        private static bool IsTemplate(XElement element)
        {
            string local = element.Name.LocalName;
            return local == "ControlTemplate" || local == "DataTemplate" || local == "ItemsPanelTemplate" || local == "HierarchicalDataTemplate";
        }

        /// <summary>
        /// The C# name of the element's type: the bare name for the Silverlight xmlns, global::Ns.Name for
        /// clr-namespace and the mapped URIs, null for an unknown xmlns.
        /// </summary>
        private static string TypeName(XElement element, StringBuilder warnings, HashSet<string> ignorable, string name)
        {
            string xmlns = element.Name.NamespaceName;
            string local = element.Name.LocalName;
            if (SilverlightXmlns.Contains(xmlns))
            {
                return local;
            }
            if (MappedXmlns.TryGetValue(xmlns, out var mapped))
            {
                return "global::" + mapped + "." + local;
            }
            if (xmlns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                string clr = xmlns.Substring("clr-namespace:".Length);
                int semicolon = clr.IndexOf(';');
                if (semicolon >= 0)
                {
                    clr = clr.Substring(0, semicolon);
                }
                return "global::" + clr.Trim() + "." + local;
            }
            if (xmlns == XamlNamespace)
            {
                switch (local)
                {
                    case "String": return "string";
                    case "Double": return "double";
                    case "Int32": return "int";
                    case "Boolean": return "bool";
                }
            }
            if (name != null)
            {
                warnings.Append(name).Append('\t').Append(xmlns).Append('\n');
            }
            return null;
        }

        /// <summary>
        /// The namespaces of the prefixes listed in mc:Ignorable (the designer's d:, ...).
        /// </summary>
        private static HashSet<string> IgnorableNamespaces(XElement root)
        {
            var result = new HashSet<string> { MarkupCompatibilityNamespace };
            string prefixes = (string)root.Attribute(XName.Get("Ignorable", MarkupCompatibilityNamespace));
            if (prefixes != null)
            {
                foreach (var prefix in prefixes.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var ns = root.GetNamespaceOfPrefix(prefix);
                    if (ns != null)
                    {
                        result.Add(ns.NamespaceName);
                    }
                }
            }
            return result;
        }

        private static string Identifier(string name)
        {
            return SyntaxFacts.GetKeywordKind(name) != SyntaxKind.None ? "@" + name : name;
        }

        private static string Literal(string value)
        {
            return SymbolDisplay.FormatLiteral(value, true);
        }
    }
}
