/*
 * Parses an auth-server XML reply and turns a reported error into an exception, so a caller
 * receives a document only when its error-status element is missing or holds something other than
 * "1".
 */
using System;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using System.Xml.Linq;

namespace Zaldalin.Solsavan.baseplayer.infrastructure.authwindow.response
{
    /// <summary>
    ///     Interpret the Auth-server response
    /// </summary>
    public static class ResponseHelper
    {
        public static XDocument Parse(String data)
        {
            try
            {
                //Load the XML response
                XDocument response = data.TryGetXml();

                //Get Error status
                XElement error = response.TryGetElement(ResponseObject.AuthServerResponseNodes.ErrorStatus.ToString());
                // Only the exact text "1" counts as an error; "0", "true" or an absent element all
                // fall through to the return.
                if (error != null && error.Value == "1")
                {
                    String message = response.TryGetElement(ResponseObject.AuthServerResponseNodes.Message.ToString())?.Value;
                    if(message == null) 
                        throw new Exception("Error occurred. Error: " + message);

                    // The server's message text becomes the exception message unchanged.
                    throw new Exception(message);
                }

                return response;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
