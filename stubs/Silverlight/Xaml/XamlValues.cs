// Stand-in for the Silverlight runtime's XAML type converters: attribute text to the value a property
// takes (numbers in the invariant culture, enums, Thickness, GridLength, colours and brushes, URIs,
// image sources, durations and key times, types, property paths, path geometry).
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace System.Windows.Markup
{
    internal static class XamlValues
    {
        private static readonly char[] Separators = { ',', ' ' };

        /// <summary>
        /// The value of the given type that the text stands for; resolveType turns "prefix:Name" into a
        /// type where the target is a Type.
        /// </summary>
        internal static object Convert(string text, Type type, Func<string, Type> resolveType = null)
        {
            if (type == typeof(object) || type == typeof(string))
            {
                return text;
            }
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                if (string.IsNullOrWhiteSpace(text))
                {
                    return null;
                }
                type = underlying;
            }
            string s = text.Trim();
            try
            {
                if (type.IsEnum)
                {
                    return Enum.Parse(type, s, true);
                }
                if (type == typeof(bool))
                {
                    return bool.Parse(s);
                }
                if (type == typeof(double))
                {
                    return ParseDouble(s);
                }
                if (type == typeof(float))
                {
                    return (float)ParseDouble(s);
                }
                if (type.IsPrimitive || type == typeof(decimal))
                {
                    return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
                }
                if (type == typeof(Thickness))
                {
                    var n = Numbers(s);
                    return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
                }
                if (type == typeof(CornerRadius))
                {
                    var n = Numbers(s);
                    return n.Length == 1 ? new CornerRadius(n[0]) : new CornerRadius { TopLeft = n[0], TopRight = n[1], BottomRight = n[2], BottomLeft = n[3] };
                }
                if (type == typeof(GridLength))
                {
                    return ParseGridLength(s);
                }
                if (type == typeof(Point))
                {
                    var n = Numbers(s);
                    return new Point(n[0], n[1]);
                }
                if (type == typeof(Size))
                {
                    var n = Numbers(s);
                    return new Size(n[0], n[1]);
                }
                if (type == typeof(Rect))
                {
                    var n = Numbers(s);
                    return new Rect(n[0], n[1], n[2], n[3]);
                }
                if (type == typeof(Color))
                {
                    return ParseColor(s);
                }
                if (typeof(Brush).IsAssignableFrom(type) && type.IsAssignableFrom(typeof(SolidColorBrush)))
                {
                    return new SolidColorBrush(ParseColor(s));
                }
                if (type == typeof(Uri))
                {
                    return new Uri(s, UriKind.RelativeOrAbsolute);
                }
                if (typeof(ImageSource).IsAssignableFrom(type) && type.IsAssignableFrom(typeof(BitmapImage)))
                {
                    return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
                }
                if (type == typeof(TimeSpan))
                {
                    return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
                }
                if (type == typeof(Duration))
                {
                    return s == "Automatic" ? Duration.Automatic : s == "Forever" ? Duration.Forever : new Duration(TimeSpan.Parse(s, CultureInfo.InvariantCulture));
                }
                if (type == typeof(KeyTime))
                {
                    return KeyTime.FromTimeSpan(TimeSpan.Parse(s, CultureInfo.InvariantCulture));
                }
                if (type == typeof(RepeatBehavior))
                {
                    return s == "Forever" ? RepeatBehavior.Forever
                        : s.EndsWith("x", StringComparison.Ordinal) ? new RepeatBehavior(ParseDouble(s.Substring(0, s.Length - 1)))
                        : new RepeatBehavior(TimeSpan.Parse(s, CultureInfo.InvariantCulture));
                }
                if (type == typeof(Type) && resolveType != null)
                {
                    return resolveType(s);
                }
                if (type == typeof(PropertyPath))
                {
                    return new PropertyPath(s);
                }
                if (typeof(Geometry).IsAssignableFrom(type) && type.IsAssignableFrom(typeof(PathGeometry)))
                {
                    // The path markup is only kept as text on the geometry and no figures are
                    // parsed from it, whereas Silverlight's parser turns path markup into geometry
                    // that can be drawn.
                    return new PathGeometry { Text = s };
                }
                var named = NamedValue(type, s);
                if (named != null)
                {
                    return named;
                }
                var ctor = type.GetConstructor(new[] { typeof(string) });
                if (ctor != null)
                {
                    return ctor.Invoke(new object[] { text });
                }
            }
            catch (Exception ex) when (!(ex is XamlParseException))
            {
                throw new XamlParseException("Cannot convert '" + text + "' to " + type.Name + ".", ex);
            }
            throw new XamlParseException("Cannot convert '" + text + "' to " + type.Name + ".");
        }

        /// <summary>
        /// A value made for a property of the given type: text converted, numbers changed to the number
        /// type, anything else as it is.
        /// </summary>
        internal static object Coerce(object value, Type type)
        {
            if (type == null || value == null && !type.IsValueType)
            {
                return value;
            }
            if (value == null)
            {
                return Nullable.GetUnderlyingType(type) != null ? null : Activator.CreateInstance(type);
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (value is string s)
            {
                return Convert(s, type);
            }
            if (type == typeof(string))
            {
                return value.ToString();
            }
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value is IConvertible && (target.IsPrimitive || target == typeof(decimal)))
            {
                return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            return value;
        }

        private static double ParseDouble(string s)
        {
            switch (s)
            {
                case "Auto":
                case "NaN":
                    return double.NaN;
                case "Infinity":
                    return double.PositiveInfinity;
                case "-Infinity":
                    return double.NegativeInfinity;
            }
            return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static double[] Numbers(string s)
        {
            return s.Split(Separators, StringSplitOptions.RemoveEmptyEntries).Select(ParseDouble).ToArray();
        }

        private static GridLength ParseGridLength(string s)
        {
            if (string.Equals(s, "Auto", StringComparison.OrdinalIgnoreCase))
            {
                return GridLength.Auto;
            }
            if (s.EndsWith("*", StringComparison.Ordinal))
            {
                string factor = s.Substring(0, s.Length - 1);
                return new GridLength(factor.Length == 0 ? 1 : ParseDouble(factor), GridUnitType.Star);
            }
            return new GridLength(ParseDouble(s));
        }

        /// <summary>
        /// "#AARRGGBB", "#RRGGBB", "#ARGB", "#RGB" or a colour name (Red, Transparent, ...).
        /// </summary>
        internal static Color ParseColor(string s)
        {
            if (s.StartsWith("#", StringComparison.Ordinal))
            {
                string hex = s.Substring(1);
                if (hex.Length == 3 || hex.Length == 4)
                {
                    hex = string.Concat(hex.Select(c => new string(c, 2)));
                }
                if (hex.Length == 6)
                {
                    hex = "FF" + hex;
                }
                uint argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            var property = typeof(Colors).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (property != null)
            {
                return (Color)property.GetValue(null);
            }
            var known = System.Drawing.Color.FromName(s);
            if (!known.IsKnownColor)
            {
                throw new XamlParseException("'" + s + "' is not a colour.");
            }
            return Color.FromArgb(known.A, known.R, known.G, known.B);
        }

        /// <summary>
        /// A value named on the type's companion class of static values (Cursors.Hand, FontWeights.Bold, ...).
        /// </summary>
        private static object NamedValue(Type type, string name)
        {
            var holder = type.Assembly.GetType(type.FullName + "s");
            var member = holder?.GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (member != null && type.IsAssignableFrom(member.PropertyType))
            {
                return member.GetValue(null);
            }
            var field = holder?.GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return field != null && type.IsAssignableFrom(field.FieldType) ? field.GetValue(null) : null;
        }
    }
}
