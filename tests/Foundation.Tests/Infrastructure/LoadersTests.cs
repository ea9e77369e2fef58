/*
 * Tests the loaders that fetch content over HTTP and the navigation helper. The template test
 * merges a skin into the application's resources and checks the events for a missing or empty
 * setting, an absent file and broken XAML. The XAP test builds a real assembly in memory, packs it
 * with a manifest into a zip, and has the loader create a type from it. The navigation test sets
 * the helper's static root, history and redirect table first, since those are shared by every
 * caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using Xunit;
using Zaldalin.Solsavan.baseplayer.infrastructure.authwindow.navigation;
using Zaldalin.Solsavan.baseplayer.infrastructure.utilities.templates;
using Zaldalin.Solsavan.baseplayer.infrastructure.utilities.xap;

namespace Player.Tests.Infrastructure
{
    public class LoadersTests
    {
        [Fact]
        public void TemplatesManagerMergesTheSkinNamedInThePlayerSettings()
        {
            var skin = "<ResourceDictionary xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"><SolidColorBrush x:Key=\"Accent\" Color=\"#FF102030\"/></ResourceDictionary>";
            using (var server = new LoopbackServer(new Dictionary<string, byte[]> { { "/skin.xaml", Encoding.UTF8.GetBytes(skin) }, { "/broken.xaml", Encoding.UTF8.GetBytes("<ResourceDictionary") } }))
            {
                // WPF allows one Application per AppDomain, so an existing one is reused.
                var app = Application.Current ?? new Application();
                var manager = new TemplatesManager();
                bool merged = false, notSpecified = false;
                Exception failed = null;
                manager.TemplatePreloadedAndMerged += (s, e) => merged = true;
                manager.TemplateNotSpecified += (s, e) => notSpecified = true;
                manager.TemplatePreloadFailed += (s, e) => failed = e.Value;
                Dispatcher.Current.Attach();

                // The skin address is percent-escaped inside TemplateUrl, so the manager unescapes
                // it before downloading.
                manager.PreloadAndMerge(XDocument.Parse("<InitParams><PlayerSettings><TemplateUrl>" + Uri.EscapeDataString(server.Address + "skin.xaml") + "</TemplateUrl></PlayerSettings></InitParams>"));

                Assert.True(Dispatcher.Current.RunUntil(() => merged, TimeSpan.FromSeconds(10)));
                // The merged brush is now reachable from the application's resources.
                Assert.Equal("#FF102030", app.Resources["Accent"].ToString());
                manager.PreloadAndMerge(XDocument.Parse("<InitParams><PlayerSettings/></InitParams>"));
                // A PlayerSettings element with no TemplateUrl is reported at once, without
                // running the dispatcher.
                Assert.True(notSpecified);
                manager.PreloadAndMerge(XDocument.Parse("<InitParams/>"));
                // With no PlayerSettings at all, the failure event is raised at once with this
                // message.
                Assert.Equal("Player settings are empty.", failed.Message);

                // A skin that is not there, or not XAML, is reported as failed too.
                failed = null;
                manager.PreloadAndMerge(XDocument.Parse("<InitParams><PlayerSettings><TemplateUrl>" + server.Address + "missing.xaml</TemplateUrl></PlayerSettings></InitParams>"));
                Assert.True(Dispatcher.Current.RunUntil(() => failed != null, TimeSpan.FromSeconds(10)));
                // The server answers 404 for the unknown path, which surfaces as a WebException.
                Assert.IsType<System.Net.WebException>(failed);
                failed = null;
                manager.PreloadAndMerge(XDocument.Parse("<InitParams><PlayerSettings><TemplateUrl>" + server.Address + "broken.xaml</TemplateUrl></PlayerSettings></InitParams>"));
                Assert.True(Dispatcher.Current.RunUntil(() => failed != null, TimeSpan.FromSeconds(10)));
                Assert.StartsWith("Unable to merge dictionaries.", failed.Message);
            }
        }

        [Fact]
        public void XapLoaderCreatesTheTypeFromTheRootAssemblyOfThePackage()
        {
            // The assembly is built in memory and saved as a DLL, so the test needs no prebuilt
            // plugin file.
            var builder = new PersistedAssemblyBuilder(new AssemblyName("AuthPlugin"), typeof(object).Assembly);
            var type = builder.DefineDynamicModule("AuthPlugin").DefineType("AuthPlugin.LoginWindow", TypeAttributes.Public | TypeAttributes.Class);
            type.DefineDefaultConstructor(MethodAttributes.Public);
            type.CreateType();
            var dll = new MemoryStream();
            builder.Save(dll);
            var xap = new MemoryStream();
            // leaveOpen is true, so the xap stream stays usable after the archive is written and
            // closed.
            using (var zip = new ZipArchive(xap, ZipArchiveMode.Create, true))
            {
                using (var w = new StreamWriter(zip.CreateEntry("AppManifest.xaml").Open()))
                {
                    // The manifest lists the DLL as an AssemblyPart, which is how the loader finds
                    // the assembly to load.
                    w.Write("<Deployment><Deployment.Parts><AssemblyPart Source=\"AuthPlugin.dll\"/></Deployment.Parts></Deployment>");
                }
                using (var s = zip.CreateEntry("AuthPlugin.dll").Open())
                {
                    s.Write(dll.ToArray(), 0, (int)dll.Length);
                }
            }
            using (var server = new LoopbackServer(new Dictionary<string, byte[]> { { "/auth.xap", xap.ToArray() } }))
            {
                object created = null;
                Exception failed = null;
                var loader = new XapLoader();
                loader.XapPreloadSuccess += e => created = e.Instance;
                loader.XapPreloadFailed += e => failed = e;
                Dispatcher.Current.Attach();

                loader.LoadXap(new Uri(server.Address + "auth.xap"), "AuthPlugin", "LoginWindow");
                Assert.True(Dispatcher.Current.RunUntil(() => created != null, TimeSpan.FromSeconds(10)));
                // With assembly "AuthPlugin" and type "LoginWindow", the created object's full
                // name is "AuthPlugin.LoginWindow".
                Assert.Equal("AuthPlugin.LoginWindow", created.GetType().FullName);

                loader.LoadXap(new Uri(server.Address + "auth.xap"), "Other", "LoginWindow");
                Assert.True(Dispatcher.Current.RunUntil(() => failed != null, TimeSpan.FromSeconds(10)));
                // An assembly name not in the package is reported through XapPreloadFailed.
                Assert.Equal("Could not find specified assembly.", failed.Message);
            }
        }

        [Fact]
        public void NavigationHelperGoesBackAndRedirectsByTheReply()
        {
            var shown = new Grid();
            NavigationHelper.Root = shown;
            NavigationHelper.History.Clear();
            NavigationHelper.RedirectTable["signin"] = typeof(Canvas);
            var page = new StackPanel();

            NavigationHelper.Navigate(page);
            NavigationHelper.TryRedirect(XDocument.Parse("<Reply><Redirect>signin</Redirect></Reply>"));
            // The redirect key "signin" shows a new Canvas taken from RedirectTable.
            Assert.IsType<Canvas>(shown.Children[0]);
            NavigationHelper.HistoryBack();
            Assert.IsType<StackPanel>(shown.Children[0]);
            // Going back shows a new StackPanel rather than the page first navigated to.
            Assert.NotSame(page, shown.Children[0]);
            // A key missing from the redirect table throws.
            Assert.ThrowsAny<Exception>(() => NavigationHelper.TryRedirect(XDocument.Parse("<Reply><Redirect>nowhere</Redirect></Reply>")));
        }
    }
}
