/*
 * Builds and reads small XML status messages with the layout Root, then Type, then Message. Create
 * and Parse each store the document they built or parsed in one instance field.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Zaldalin.Solsavan.baseplayer.infrastructure.utilities.messaging
{
    public class MessagingHelper
    {
        #region Public properties

        /// <summary>
        /// error is an alias for Error, both equal to 1, so either name parses to the same value.
        /// </summary>
        public enum MessageTypes { Empty = 0, Error = 1, Success = 2, InProgress = 3, Completed = 4, license_delivered = 5, error = Error };

        #endregion

        #region Private properties

        XDocument _xDocumentRoot;

        #endregion

        #region Methods

        public string Create(string msg, MessageTypes type)
        {
            // For value 1 the Type text is whichever name Enum.ToString picks; both names parse
            // back to 1.
            _xDocumentRoot = new XDocument(
                new XElement("Root",
                    new XElement("Type", type.ToString()),
                    new XElement("Message", msg)
                )
            );

            return _xDocumentRoot.ToString();
        }

        /// <summary>
        /// Parse errors are swallowed, so malformed input returns the MessageObject with only the
        /// fields set before the failure.
        /// </summary>
        public MessageObject Parse(string x)
        {
            MessageObject mo = new MessageObject();

            try
            {
                _xDocumentRoot = XDocument.Parse(x);

                if (_xDocumentRoot.Root.Elements("Message").Any())
                    mo.Message = _xDocumentRoot.Root.Element("Message").Value;

                if (_xDocumentRoot.Root.Elements("Type").Any())
                {
                    MessageTypes mt = MessageTypes.Empty;
                    // An unrecognized Type text leaves mt as Empty; numeric text such as "2" also
                    // parses, giving Success.
                    Enum.TryParse<MessageTypes>(_xDocumentRoot.Root.Element("Type").Value, out mt);
                    mo.Type = mt;
                }
            }
            catch
            {
                // Discard any exception.
            }

            return mo;
        }

        #endregion
    }
}
