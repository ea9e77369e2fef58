/*
 * Downloads a XAP package, loads every assembly listed in its AppManifest.xaml and creates an
 * instance of a named type from the root assembly. LoadXap stores the names in fields and starts
 * an asynchronous download. The completion handler reads those fields later, so they must keep
 * their values until the download finishes. Every failure is reported through XapPreloadFailed
 * instead of being thrown, success raises XapPreloadSuccess with the created object, and download
 * progress is forwarded unchanged.
 */
using System;
using System.Net;
using System.Windows;
using System.Reflection;
using System.IO;
using System.Windows.Resources;
using System.Xml;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;

namespace Zaldalin.Solsavan.baseplayer.infrastructure.utilities.xap
{
    public class XapLoader
    {
        public event Action<XapLoaderEventArgs> XapPreloadSuccess;
        public event Action<Exception> XapPreloadFailed;
        public event Action<DownloadProgressChangedEventArgs> XapPreloadProgressChanged;

        public void LoadXap(Uri xapUri, string rootAssembly, string typeName)
        {
            try
            {
                this._rootAssembly = rootAssembly;
                // The type name is qualified with the assembly name: "Plugin" and "Main" give
                // "Plugin.Main", so the type must sit in a namespace equal to the assembly name.
                this._typeName = rootAssembly + "." + typeName;

                var client = new WebClient();

                client.DownloadProgressChanged += client_DownloadProgressChanged;
                client.OpenReadCompleted += client_OpenReadCompleted;
                // This returns at once, and results arrive through the two handlers attached
                // above.
                client.OpenReadAsync(xapUri);

            }
            catch (Exception e) { XapPreloadFailed.IfNotNull(q => q(e)); }
            
            
            
        }

        void client_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            try
            {
                #region Plugin
                StreamResourceInfo appManifestResource = null;

                try {              
                    // Reading e.Result throws if the download failed or was cancelled, and that
                    // lands in the surrounding catch.
                    appManifestResource = Application.GetResourceStream(new StreamResourceInfo(e.Result, null), new Uri("AppManifest.xaml", UriKind.Relative));
                
                } catch (Exception exc) { throw new Exception("Unable to get stream resource info. Error: " + exc.Message); }                

                string appManifest = null;

                try
                {
                    appManifest = new StreamReader(appManifestResource.Stream).ReadToEnd();
                }
                catch (Exception exc) { throw new Exception("Unable to read application manifest from stream. Error: " + exc.Message); }                
                
                // Manifest Source values are compared with this exact string, for example
                // "Plugin.dll".
                string rootAssemblyFileName = _rootAssembly + ".dll";
                XmlReader reader = null;

                try { reader = XmlReader.Create(new StringReader(appManifest)); } 
                catch (Exception exc) { throw new Exception("Unable to create xml reader. Error: " + exc.Message); }
                
                

                Assembly rootAssembly = null;

                try {
                    while (reader.Read())                    
                        if (reader.IsStartElement("AssemblyPart"))
                        {
                            // MoveToAttribute positions the reader on Source, and
                            // ReadAttributeValue steps to its text, so reader.Value holds the
                            // part's relative path.
                            reader.MoveToAttribute("Source");
                            reader.ReadAttributeValue();
                            // Each listed part is looked up inside the same downloaded package
                            // stream.
                            var sri = new StreamResourceInfo(e.Result, "application/binary");
                            var dll = Application.GetResourceStream(sri, new Uri(reader.Value, UriKind.Relative));
                            var part = new AssemblyPart();

                            // Every listed assembly is loaded, but only the one matching the root
                            // file name is kept for creating the instance.
                            if (reader.Value == rootAssemblyFileName)
                                rootAssembly = part.Load(dll.Stream);
                            else
                                part.Load(dll.Stream);
                        }
                }
                catch (Exception exc) { throw new Exception("Unable to read application manifest. Error: " + exc.Message); }
                                
                // A null here means that no AssemblyPart entry matched the root file name.
                if (rootAssembly == null)
                    throw new InvalidOperationException("Could not find specified assembly.");

                // Create an instance of the specified type...
                object element = rootAssembly.CreateInstance(_typeName);

                // CreateInstance uses the parameterless constructor and returns null when no type
                // has that full name.
                if (element == null)
                    throw new InvalidOperationException("Could not create instance of requested type.");

                XapPreloadSuccess.IfNotNull(q => q(new XapLoaderEventArgs(element)));                
                #endregion
             }
            catch (Exception ex)
            {
                // All errors end here, including the wrapped ones above, so none propagate into
                // the WebClient callback.
                XapPreloadFailed.IfNotNull(q => q(ex));                
            }
        }

        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            XapPreloadProgressChanged.IfNotNull(q => q(e));
        }

        /// <summary>
        /// These are written by LoadXap and read only in the completion handler.
        /// </summary>
        private string _rootAssembly;
        private string _typeName;
    }
}
