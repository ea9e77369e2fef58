using System;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Exceptions
{
    /// <summary>
    /// A download store whose XML is not in the expected form.
    /// </summary>
    public class XmlParsingServiceException : Exception
    {
        public XmlParsingServiceException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
