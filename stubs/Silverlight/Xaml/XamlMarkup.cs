// Stand-in for the Silverlight runtime's markup extensions: the "{Name arg, Key=Value}" syntax, the
// TemplateBinding link between a templated parent and its template's elements, and a plain one-way
// Binding from the data context (or a named element) evaluated when its element is loaded.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace System.Windows.Markup
{
    /// <summary>
    /// A parsed markup extension: its name, positional arguments and named arguments (values as text).
    /// </summary>
    internal sealed class XamlMarkup
    {
        public string Name { get; private set; }
        public List<string> Positional { get; } = new List<string>();
        public Dictionary<string, string> Named { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The named argument, else the first positional one.
        /// </summary>
        public string Argument(string name)
        {
            return Named.TryGetValue(name, out var value) ? value : Positional.FirstOrDefault();
        }

        public static XamlMarkup Parse(string text)
        {
            text = text.Trim();
            if (!text.StartsWith("{", StringComparison.Ordinal) || !text.EndsWith("}", StringComparison.Ordinal))
            {
                throw new XamlParseException("'" + text + "' is not a markup extension.");
            }
            string body = text.Substring(1, text.Length - 2).Trim();
            int space = body.IndexOfAny(new[] { ' ', '\t', '\r', '\n' });
            var markup = new XamlMarkup { Name = space < 0 ? body : body.Substring(0, space) };
            if (space < 0)
            {
                return markup;
            }
            foreach (var piece in Split(body.Substring(space + 1)))
            {
                int equals = TopLevelIndexOf(piece, '=');
                if (equals > 0)
                {
                    markup.Named[piece.Substring(0, equals).Trim()] = Unquote(piece.Substring(equals + 1).Trim());
                }
                else if (piece.Trim().Length > 0)
                {
                    markup.Positional.Add(Unquote(piece.Trim()));
                }
            }
            return markup;
        }

        private static IEnumerable<string> Split(string text)
        {
            var current = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            foreach (char c in text)
            {
                if (c == '\'' && depth == 0)
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == '{')
                {
                    depth++;
                }
                else if (!quoted && c == '}')
                {
                    depth--;
                }
                if (c == ',' && depth == 0 && !quoted)
                {
                    yield return current.ToString();
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }
            yield return current.ToString();
        }

        private static int TopLevelIndexOf(string text, char wanted)
        {
            int depth = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '{')
                {
                    depth++;
                }
                else if (text[i] == '}')
                {
                    depth--;
                }
                else if (text[i] == wanted && depth == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        private static string Unquote(string value)
        {
            return value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\'' ? value.Substring(1, value.Length - 2) : value;
        }
    }

    /// <summary>
    /// {TemplateBinding}: a template element's property that follows a property of the templated parent.
    /// </summary>
    internal sealed class TemplateBindingLink
    {
        public TemplateBindingLink(object target, XamlMember targetMember, DependencyProperty source)
        {
            Target = target;
            TargetMember = targetMember;
            Source = source;
        }

        public object Target { get; private set; }
        public XamlMember TargetMember { get; private set; }
        public DependencyProperty Source { get; private set; }

        /// <summary>
        /// Gives the target the value; a value the target's property cannot take is left out.
        /// </summary>
        public void Apply(object value)
        {
            try
            {
                TargetMember.SetValue(Target, value);
            }
            catch (Exception ex) when (ex is XamlParseException || ex is ArgumentException || ex is InvalidCastException || ex is TargetInvocationException)
            {
            }
        }
    }

    /// <summary>
    /// {Binding}: evaluated one way when the element it is on is loaded, and again when the source object
    /// raises PropertyChanged for the path's first step. Anything it cannot evaluate leaves the value as is.
    /// </summary>
    internal sealed class XamlBinding
    {
        private object _observed;

        public string Path { get; set; }
        public string ElementName { get; set; }
        public string RelativeSource { get; set; }
        public object Source { get; set; }
        public object Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }

        /// <summary>
        /// Attaches the binding to the target's property; host is the element whose Loaded evaluates it.
        /// </summary>
        internal static void Attach(XamlBinding binding, object target, XamlMember member, FrameworkElement host, DependencyObject templatedParent)
        {
            host = target as FrameworkElement ?? host;
            if (target == null || member == null || host == null)
            {
                return;
            }
            // The binding is evaluated only when the host raises Loaded, and only one way; setting
            // it does not read the source at once, and no value is written back to the source,
            // unlike Silverlight's TwoWay mode.
            host.Loaded += (s, e) => binding.Update(target, member, host, templatedParent);
        }

        private void Update(object target, XamlMember member, FrameworkElement host, DependencyObject templatedParent)
        {
            try
            {
                object source = Source
                    ?? (ElementName != null ? host.FindName(ElementName)
                    : RelativeSource == "Self" ? target
                    : RelativeSource == "TemplatedParent" ? templatedParent
                    : host.DataContext);
                if (source == null)
                {
                    return;
                }
                Observe(source, target, member, host, templatedParent);
                object value = source;
                foreach (var step in (Path ?? ".").Split('.').Where(p => p.Length > 0))
                {
                    if (value == null)
                    {
                        break;
                    }
                    var property = value.GetType().GetProperty(step, BindingFlags.Public | BindingFlags.Instance);
                    if (property == null)
                    {
                        // A path step with no public instance property gives FallbackValue here.
                        value = FallbackValue;
                        break;
                    }
                    value = property.GetValue(value);
                }
                if (Converter != null)
                {
                    var convert = Converter.GetType().GetMethod("Convert", new[] { typeof(object), typeof(Type), typeof(object), typeof(CultureInfo) });
                    // The converter is found by a Convert(object, Type, object, CultureInfo)
                    // method, and a null result keeps the unconverted value; in Silverlight a
                    // converter's null return becomes the bound value.
                    value = convert?.Invoke(Converter, new[] { value, member.Type, ConverterParameter, CultureInfo.CurrentCulture }) ?? value;
                }
                if (value != null && StringFormat != null)
                {
                    value = string.Format(CultureInfo.CurrentCulture, StringFormat.Contains("{") ? StringFormat : "{0:" + StringFormat + "}", value);
                }
                if (value == null && TargetNullValue != null)
                {
                    value = TargetNullValue;
                }
                member.SetValue(target, value);
            }
            catch (Exception)
            {
                // A binding the stand-in cannot evaluate leaves the target's value as it was.
            }
        }

        private void Observe(object source, object target, XamlMember member, FrameworkElement host, DependencyObject templatedParent)
        {
            // Only the first source this binding sees is watched, and only for the path's first
            // step; a Silverlight binding listens at each step of the path and moves to a new
            // source when the data context changes.
            if (_observed != null || !(source is INotifyPropertyChanged notifying))
            {
                return;
            }
            _observed = source;
            string first = (Path ?? string.Empty).Split('.')[0];
            notifying.PropertyChanged += (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == first)
                {
                    Update(target, member, host, templatedParent);
                }
            };
        }
    }
}
