using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Threading;
using Zaldalin.Solsavan.baseplayer.infrastructure.authwindow.response;
using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Solsavan.media.LicenseAcquirer
{
    /// <summary>
    /// The player's licence acquirer: before the licence request goes to the licence server, the user
    /// is authenticated at AuthenticationSettings.Url when the settings allow it (silently, or with
    /// the authentication window shown); each step is reported through the events. Once disposed it
    /// reports nothing more. A refused authentication fails the acquisition, then cancels it.
    /// </summary>
    public class SolsavanLicenseAcquirer : System.Windows.Media.LicenseAcquirer, IDisposable
    {
        private static readonly HttpClient _client = new HttpClient();
        private bool _disposed;

        public SolsavanLicenseAcquirer()
        {
            AcquireLicenseCompleted += SolsavanLicenseAcquirer_AcquireLicenseCompleted;
        }

        public event EventHandler LicenseAcquisitionStarted;
        public event EventHandler LicenseAcquisitionCompleted;
        public event EventHandler<CustomEventArgs<LicenseAcquisitionStates>> LicenseAcquisitionStateChanged;
        public event EventHandler<CustomEventArgs<Exception>> LicenseAcquisitionFailed;
        public event EventHandler NonsilentAuthenticationRequestStarted;
        public event EventHandler NonsilentAuthenticationRequestCompleted;
        public event EventHandler<CustomEventArgs<Exception>> NonsilentAuthenticationRequestFailed;
        public event EventHandler SilentAuthenticationRequestStarted;
        public event EventHandler SilentAuthenticationRequestCompleted;
        public event EventHandler<CustomEventArgs<Exception>> SilentAuthenticationRequestFailed;

        public bool IsFileLocal { get; set; }
        public AuthenticationWindow AuthenticationWindow { get; set; }
        public AuthenticationSettings AuthenticationSettings { get; set; }

        /// <summary>
        /// Ends the acquisition under way (it completes as cancelled); no event is raised after this.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            CancelAsync();
        }

        /// <summary>
        /// Started, then the authentication the settings allow (silent first), then Pending while the
        /// licence server is asked.
        /// </summary>
        protected override void OnAcquireLicense(Stream licenseChallenge, Uri licenseServerUri)
        {
            Raise(LicenseAcquisitionStarted);
            RaiseState(LicenseAcquisitionStates.Started);
            Action request = () =>
            {
                RaiseState(LicenseAcquisitionStates.Pending);
                base.OnAcquireLicense(licenseChallenge, licenseServerUri);
            };
            var settings = AuthenticationSettings;
            if (settings != null && settings.Url != null && settings.IsSilentAuthEnabled)
            {
                Authenticate(settings.Url, SilentAuthenticationRequestStarted, SilentAuthenticationRequestCompleted, SilentAuthenticationRequestFailed, request);
            }
            else if (settings != null && settings.Url != null && settings.IsNonsilentAuthEnabled && AuthenticationWindow != null)
            {
                Authenticate(settings.Url, NonsilentAuthenticationRequestStarted, NonsilentAuthenticationRequestCompleted, NonsilentAuthenticationRequestFailed, request);
            }
            else
            {
                request();
            }
        }

        /// <summary>
        /// Asks the authentication server (its reply is read as 003's auth-server response: an
        /// ErrorStatus of 1 refuses); a refusal fails the licence acquisition too.
        /// </summary>
        private void Authenticate(Uri url, EventHandler started, EventHandler completed, EventHandler<CustomEventArgs<Exception>> failed, Action next)
        {
            Raise(started);
            var dispatcher = Dispatcher.Current;
            Task.Run(async () =>
            {
                try
                {
                    ResponseHelper.Parse(await (await _client.GetAsync(url)).Content.ReadAsStringAsync());
                    dispatcher.BeginInvoke(() =>
                    {
                        Raise(completed);
                        if (!_disposed)
                        {
                            next();
                        }
                    });
                }
                catch (Exception ex)
                {
                    dispatcher.BeginInvoke(() =>
                    {
                        if (!_disposed)
                        {
                            failed.IfNotNull(h => h(this, new CustomEventArgs<Exception>(ex)));
                        }
                        Fail(ex);
                        CancelAsync();
                    });
                }
            });
        }

        private void SolsavanLicenseAcquirer_AcquireLicenseCompleted(object sender, AcquireLicenseCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                return;
            }
            if (e.Error != null)
            {
                Fail(e.Error);
                return;
            }
            RaiseState(LicenseAcquisitionStates.Acquired);
            RaiseState(LicenseAcquisitionStates.Ended);
            Raise(LicenseAcquisitionCompleted);
        }

        private void Fail(Exception error)
        {
            RaiseState(LicenseAcquisitionStates.Failed);
            if (!_disposed)
            {
                LicenseAcquisitionFailed.IfNotNull(h => h(this, new CustomEventArgs<Exception>(error)));
            }
        }

        private void Raise(EventHandler handler)
        {
            if (!_disposed)
            {
                handler.IfNotNull(h => h(this, EventArgs.Empty));
            }
        }

        private void RaiseState(LicenseAcquisitionStates state)
        {
            if (!_disposed)
            {
                LicenseAcquisitionStateChanged.IfNotNull(h => h(this, new CustomEventArgs<LicenseAcquisitionStates>(state)));
            }
        }
    }
}
