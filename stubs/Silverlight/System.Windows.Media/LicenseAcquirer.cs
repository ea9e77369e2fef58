// Stand-in for the Silverlight runtime (System.Windows.Media): the DRM licence acquirer. The challenge
// is posted to the licence server through .NET's networking; no answer holds a licence this stand-in
// can read, so the acquisition completes with an error (the licence server refuses).
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows.Media
{
    public class AcquireLicenseCompletedEventArgs : EventArgs
    {
        internal AcquireLicenseCompletedEventArgs(Exception error, string responseCustomData)
        {
            Error = error;
            ResponseCustomData = responseCustomData;
        }

        public Exception Error { get; private set; }
        public bool Cancelled { get; internal set; }
        public string ResponseCustomData { get; private set; }
    }

    public class LicenseAcquirer
    {
        private static readonly HttpClient _client = new HttpClient();

        /// <summary>
        /// The licence server address to use instead of the one in the content's header.
        /// </summary>
        public Uri LicenseServerUriOverride { get; set; }

        /// <summary>
        /// Text sent in the challenge's CustomData element.
        /// </summary>
        public string ChallengeCustomData { get; set; }

        public event EventHandler<AcquireLicenseCompletedEventArgs> AcquireLicenseCompleted;

        /// <summary>
        /// Acquires the licence of the given protected stream; completes through AcquireLicenseCompleted.
        /// </summary>
        public void AcquireLicenseAsync(Stream mediaStream)
        {
            var challenge = new XDocument(new XElement("AcquireLicense",
                new XElement("Challenge", mediaStream == null || !mediaStream.CanSeek ? 0 : mediaStream.Length),
                new XElement("CustomData", ChallengeCustomData ?? string.Empty)));
            if (LicenseServerUriOverride == null)
            {
                Dispatcher.Current.BeginInvoke(() => Complete(new InvalidOperationException("No licence server address is known for this content."), null));
                return;
            }
            OnAcquireLicense(new MemoryStream(Encoding.UTF8.GetBytes(challenge.ToString())), LicenseServerUriOverride);
        }

        /// <summary>
        /// Gives up the acquisition under way: it completes as cancelled, with no error.
        /// </summary>
        public void CancelAsync()
        {
            Dispatcher.Current.BeginInvoke(() => Complete(null, null, true));
        }

        /// <summary>
        /// Sends the challenge to the licence server and hands the answer to SetLicenseResponse.
        /// </summary>
        protected virtual void OnAcquireLicense(Stream licenseChallenge, Uri licenseServerUri)
        {
            var dispatcher = Dispatcher.Current;
            Task.Run(async () =>
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, licenseServerUri) { Content = new StreamContent(licenseChallenge) };
                    request.Headers.Add("SOAPAction", "\"http://schemas.microsoft.com/DRM/2007/03/protocols/AcquireLicense\"");
                    var answer = await _client.SendAsync(request);
                    var body = await answer.Content.ReadAsStringAsync();
                    dispatcher.BeginInvoke(() => SetLicenseResponse(new MemoryStream(Encoding.UTF8.GetBytes(body))));
                }
                catch (Exception ex)
                {
                    dispatcher.BeginInvoke(() => Complete(new InvalidOperationException("The licence server could not be reached: " + ex.Message, ex), null));
                }
            });
        }

        /// <summary>
        /// Reads the licence server's answer: one holding a License element grants it; a fault, or any
        /// other answer, refuses it.
        /// </summary>
        protected void SetLicenseResponse(Stream licenseResponse)
        {
            string text = new StreamReader(licenseResponse).ReadToEnd();
            XDocument doc = null;
            try
            {
                doc = XDocument.Parse(text);
            }
            catch (Exception)
            {
            }
            XElement license = null, fault = null, custom = null;
            foreach (var e in doc == null ? new XElement[0] : doc.Descendants())
            {
                license = license ?? (e.Name.LocalName == "License" ? e : null);
                fault = fault ?? (e.Name.LocalName == "faultstring" ? e : null);
                custom = custom ?? (e.Name.LocalName == "CustomData" ? e : null);
            }
            Complete(license != null ? null : new InvalidOperationException("The licence server refused the licence: " + (fault != null ? fault.Value : "its answer holds no licence.")), custom?.Value);
        }

        private void Complete(Exception error, string customData, bool cancelled = false)
        {
            AcquireLicenseCompleted?.Invoke(this, new AcquireLicenseCompletedEventArgs(error, customData) { Cancelled = cancelled });
        }
    }
}
