using System;
using System.Collections.Generic;
using System.Linq;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    /// <summary>
    /// An address's query arguments: each argument's name and the token whose value it carries.
    /// </summary>
    public class QueryArguments : Dictionary<string, ReplaceableTokens>
    {
        /// <summary>
        /// "name=value&amp;..." with each token's value escaped; a token without a value gives an
        /// empty one.
        /// </summary>
        public string ToQueryString(Dictionary<ReplaceableTokens, string> values)
        {
            return string.Join("&", this.Select(a =>
            {
                string value;
                return a.Key + "=" + Uri.EscapeDataString(values != null && values.TryGetValue(a.Value, out value) && value != null ? value : string.Empty);
            }));
        }
    }
}
