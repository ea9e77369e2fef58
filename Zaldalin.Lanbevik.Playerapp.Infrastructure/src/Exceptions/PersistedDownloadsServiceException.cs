/*
 * Exception type for the persisted downloads service, with three constructors that forward to
 * System.Exception.
 */
using System;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Exceptions
{
    public class PersistedDownloadsServiceException: Exception
    {
        public PersistedDownloadsServiceException()
            : base()
        { }

        public PersistedDownloadsServiceException(string message)
            : base(message)
        { }

        /// <summary>
        /// Keeps the underlying cause as InnerException.
        /// </summary>
        public PersistedDownloadsServiceException(string message, Exception inner)
            : base(message, inner)
        { }
    }
}
