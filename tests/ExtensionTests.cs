/*
 * Checks the helper calls that wrap an integrator extension around a save, and the
 * cache-invalidation request sent to the configurator. A private Extension subclass records the
 * arguments it receives and then cancels, proceeds or throws as asked, so each case can assert
 * both what the helper reported and what the extension saw. The invalidation test starts an
 * HttpListener on a free loopback port, points the identifier's configurator root at it, and reads
 * back the raw URL of each request.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Renlerio.MPC.Common.Integration;
using Renlerio.MPC.Common.Integration.NetSuite;
using Renlerio.NetSuite.Core.Web;
using Xunit;

namespace Renlerio.NetSuite.Core.Tests
{
    public class ExtensionTests
    {
        private readonly NsContext _context = new NsContext(new NetSuiteIdentifier(), new NsEntityIdentifier(NsRecordType.salesOrder, "8"));
        private readonly SaveContext _saveContext = new SaveContext { LineItemId = 1, SeriesId = "3:BIKES" };

        /// <summary>
        /// No Assert.Throws wraps the call, so the Throw row expects the helper to catch the
        /// extension's exception and report the save as cancelled.
        /// </summary>
        [Theory]
        [InlineData(Behavior.Cancel, true)]
        [InlineData(Behavior.Proceed, false)]
        [InlineData(Behavior.Throw, true)]
        public void BeforeSaveToNs_CancelsWhenTheExtensionAsksOrFails(Behavior behavior, bool cancelled)
        {
            var extension = new Extension(behavior);
            bool cancelSave;

            NsIntegratorExtensionUtility.BeforeSaveToNs(extension, _context, _saveContext, "<configuration/>", out cancelSave);

            Assert.Equal(cancelled, cancelSave);
            // The helper takes the XML after the save context, but the extension's override takes
            // it before, so this tuple checks that each argument reached the right slot.
            Assert.Equal((_context, _saveContext, "<configuration/>"), (extension.Context, extension.SaveContext, extension.Xml));
        }

        /// <summary>
        /// The saved flag the extension receives is the inverse of cancelSave. The Throw row passes
        /// only if AfterSaveToNs does not let the extension's InvalidOperationException escape.
        /// </summary>
        [Theory]
        [InlineData(Behavior.Proceed, false, true)]
        [InlineData(Behavior.Proceed, true, false)]
        [InlineData(Behavior.Throw, false, true)]
        public void AfterSaveToNs_TellsTheExtensionWhetherItSavedAndSwallowsItsErrors(Behavior behavior, bool cancelSave, bool saved)
        {
            var extension = new Extension(behavior);

            NsIntegratorExtensionUtility.AfterSaveToNs(extension, _context, _saveContext, "<configuration/>", cancelSave);

            Assert.Equal(saved, extension.Saved);
            Assert.Same(_saveContext, extension.SaveContext);
        }

        [Fact]
        public void InvalidateCache_GetsTheConfiguratorsInvalidatorAndRaisesOtherThanOk()
        {
            var port = freePort();
            var identifier = new NetSuiteIdentifier { ConfiguratorRootUrl = $"http://127.0.0.1:{port}" };
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // The answer task is started before the call so the listener is already waiting
                // when the request arrives. It yields the raw URL only for a GET; any other method
                // name would fail the URL assertion.
                var received = answer(listener, HttpStatusCode.OK);

                CacheInvalidator.InvalidateCache(identifier, CacheInvalidatorToken.MappedProperties);

                Assert.Equal("/site/pages/CacheInvalidator.ashx?target=MappedProperties", received.Result);
                received = answer(listener, HttpStatusCode.ServiceUnavailable);
                var error = Assert.Throws<Exception>(() => CacheInvalidator.InvalidateCache(identifier, CacheInvalidatorToken.All));
                Assert.Equal("/site/pages/CacheInvalidator.ashx?target=All", received.Result);
                // The message joins the numeric status and the enum name. The next assert expects
                // the inner exception to carry the same text.
                Assert.Equal("Unexpected response code: (503) ServiceUnavailable", error.Message);
                Assert.Equal(error.Message, error.InnerException.Message);
            }
        }

        /// <summary>
        /// Public because it appears as a parameter of the public theory methods, which a private
        /// nested type could not be.
        /// </summary>
        public enum Behavior { Cancel, Proceed, Throw }

        private class Extension : NsWebIntegratorExtensionBase
        {
            private readonly Behavior _behavior;

            public Extension(Behavior behavior)
            {
                _behavior = behavior;
            }

            public NsContext Context { get; private set; }
            public SaveContext SaveContext { get; private set; }
            public string Xml { get; private set; }
            public bool? Saved { get; private set; }

            /// <summary>
            /// Arguments are stored before anything can throw, so the Throw case still records
            /// them. Throw sets cancelSave to false before throwing, so the true that the test
            /// expects for that row comes from the helper's handling of the exception.
            /// </summary>
            public override void BeforeSaveToNs(NsContext nsContext, string xmlConfiguration, SaveContext saveContext, out bool cancelSave)
            {
                (Context, Xml, SaveContext) = (nsContext, xmlConfiguration, saveContext);
                cancelSave = _behavior == Behavior.Cancel;
                if (_behavior == Behavior.Throw)
                {
                    throw new InvalidOperationException("extension failed");
                }
            }

            public override void AfterSaveToNs(NsContext nsContext, bool saved, string xmlConfiguration, SaveContext saveContext)
            {
                (Saved, SaveContext) = (saved, saveContext);
                if (_behavior == Behavior.Throw)
                {
                    throw new InvalidOperationException("extension failed");
                }
            }
        }

        /// <summary>
        /// Serves exactly one request: it waits for the next context, replies with the given status
        /// and closes the response so the client's call returns. It then yields the raw URL for a
        /// GET, otherwise the HTTP method.
        /// </summary>
        private static Task<string> answer(HttpListener listener, HttpStatusCode status)
        {
            return listener.GetContextAsync().ContinueWith(t =>
            {
                var context = t.Result;
                context.Response.StatusCode = (int)status;
                context.Response.Close();
                return context.Request.HttpMethod == "GET" ? context.Request.RawUrl : context.Request.HttpMethod;
            });
        }

        /// <summary>
        /// Binding to port 0 makes the OS choose an unused port. The probe is stopped so the port
        /// is free for the HttpListener.
        /// </summary>
        private static int freePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
