/*
 * Tests the player's infrastructure helpers: the isolated storage store, the messaging XML helper,
 * the reply parser and the form-posting request maker. Each test drives one helper directly and
 * checks its output. The request test posts to a LoopbackServer and runs the dispatcher until the
 * completion handler has the reply.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Xunit;
using Zaldalin.Solsavan.baseplayer.infrastructure.authwindow.response;
using Zaldalin.Solsavan.baseplayer.infrastructure.extensions;
using Zaldalin.Solsavan.baseplayer.infrastructure.utilities.isostore;
using Zaldalin.Solsavan.baseplayer.infrastructure.utilities.messaging;
using Zaldalin.Solsavan.baseplayer.infrastructure.utilities.request;

namespace Player.Tests.Infrastructure
{
    public class InfrastructureTests
    {
        [Fact]
        public void IsoStoreManagerSavesLoadsChecksAndDeletes()
        {
            // A GUID in the name keeps this file apart from any other run's data in the store.
            var name = "test-" + Guid.NewGuid() + ".xml";

            IsoStoreManager.SaveData("<firstRun>\n1</firstRun>", name, IsoStoreManager.StoreType.AppStore);

            // A file saved to AppStore is found through Machine but not through Site.
            Assert.True(IsoStoreManager.FileExists(name, IsoStoreManager.StoreType.Machine));
            Assert.False(IsoStoreManager.FileExists(name, IsoStoreManager.StoreType.Site));
            // The line break inside the saved text is gone on loading.
            Assert.Equal("<firstRun>1</firstRun>", IsoStoreManager.LoadData(name, IsoStoreManager.StoreType.LocalStore));
            IsoStoreManager.DeleteFile(name);
            Assert.False(IsoStoreManager.FileExists(name));
        }

        [Fact]
        public void MessagingHelperCreatesAndParsesThePlayersMessageTypes()
        {
            var helper = new MessagingHelper();

            var delivered = helper.Parse(helper.Create("key", MessagingHelper.MessageTypes.license_delivered));
            Assert.Equal(MessagingHelper.MessageTypes.license_delivered, delivered.Type);
            Assert.Equal("key", delivered.Message);
            // A hand-written Root with Type and Message parses the same way as one from Create.
            Assert.Equal(MessagingHelper.MessageTypes.error, helper.Parse("<Root><Type>error</Type><Message>no key</Message></Root>").Type);
            // Text that is not XML parses to the Empty type rather than throwing.
            Assert.Equal(MessagingHelper.MessageTypes.Empty, helper.Parse("not xml").Type);
        }

        [Fact]
        public void ResponseHelperRefusesAnErrorReplyAndReadsTheXmlAfterAnyPrefix()
        {
            // Anything before the XML declaration is skipped.
            var ok = ResponseHelper.Parse("garbage <?xml version=\"1.0\"?><Reply><SessionID>42</SessionID><ErrorStatus>0</ErrorStatus></Reply>");
            Assert.Equal("42", ok.TryGetElement("SessionID").Value);

            // An ErrorStatus of 1 is thrown as a plain Exception whose message is the reply's
            // Message element.
            var refused = Assert.Throws<Exception>(() => ResponseHelper.Parse("<?xml version=\"1.0\"?><Reply><ErrorStatus>1</ErrorStatus><Message>Wrong password</Message></Reply>"));
            Assert.Equal("Wrong password", refused.Message);
            // "<Reply/>", which has no XML declaration, gives null.
            Assert.Null("<Reply/>".TryGetXml());
            // Line breaks and indentation around the elements do not stop the parse.
            var formatted = ResponseHelper.Parse("<?xml version=\"1.0\"?>\n<Reply>\n  <SessionID>43</SessionID>\n</Reply>\n");
            Assert.Equal("43", formatted.TryGetElement("SessionID").Value);
        }

        [Fact]
        public void RequestMakerPostsTheFormToTheServer()
        {
            using (var server = new LoopbackServer(new Dictionary<string, byte[]> { { "/signin", System.Text.Encoding.UTF8.GetBytes("ok") } }))
            {
                string result = null;
                Dispatcher.Current.Attach();
                var maker = new RequestMaker(new Uri(server.Address + "signin"), RequestMaker.Methods.POST,
                    new Dictionary<string, string> { { "email", "a b&c" }, { "pwd", "x" } });
                maker.UploadStringCompleted += e => result = e.Result;

                maker.Execute();

                Assert.True(Dispatcher.Current.RunUntil(() => result != null, TimeSpan.FromSeconds(10)));
                Assert.Equal("ok", result);
                // The body starts with "&" before the first pair; the space is encoded as "+" and
                // the ampersand in the value as "%26".
                Assert.Equal("POST /signin application/x-www-form-urlencoded &email=a+b%26c&pwd=x", Assert.Single(server.Requests));
            }
        }
    }
}
