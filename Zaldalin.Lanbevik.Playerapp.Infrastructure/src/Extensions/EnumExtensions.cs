using System;
using System.Collections.Generic;
using System.Linq;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Extensions
{
    /// <summary>
    /// An enum's values and names, in declaration order.
    /// </summary>
    public static class EnumExtensions
    {
        public static IEnumerable<object> GetValues(Type enumType)
        {
            return Enum.GetValues(enumType).Cast<object>();
        }

        /// <summary>
        /// The names of enumType; the first argument (an instance, or null) is not read.
        /// </summary>
        public static IEnumerable<string> GetNames(object value, Type enumType)
        {
            return Enum.GetNames(enumType);
        }
    }
}
