/*
 * Runs an HttpListener on a free loopback port that answers fixed paths with fixed bytes and
 * records every request. A TcpListener on port 0 finds the port, then the HttpListener takes that
 * address. Each request is recorded as "method path content-type body", then answered with 200 and
 * the mapped bytes or 404 with an empty body. Closing the listener ends the chain of
 * BeginGetContext callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Player.Tests
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 answering the paths it is given, recording each request's method and body.
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LoopbackServer(Dictionary<string, byte[]> answers)
        {
            // A TcpListener on port 0 is given a free port, which is read and released for the
            // HttpListener prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(Address);
            _listener.Start();
            // The answers dictionary travels as the async state, so each callback can look paths
            // up without a field.
            _listener.BeginGetContext(Answer, answers);
        }

        public string Address { get; private set; }

        public List<string> Requests { get; } = new List<string>();

        private void Answer(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
            }
            catch (Exception)
            {
                // After Close, EndGetContext throws; returning here without re-arming ends the
                // loop.
                return;
            }
            // Re-arming before handling lets the next request be accepted while this one is
            // answered.
            _listener.BeginGetContext(Answer, result.AsyncState);
            var body = new StreamReader(context.Request.InputStream).ReadToEnd();
            // Callbacks run on pool threads, so additions to Requests are locked.
            lock (Requests)
            {
                Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + context.Request.ContentType + " " + body);
            }
            byte[] answer;
            context.Response.StatusCode = ((Dictionary<string, byte[]>)result.AsyncState).TryGetValue(context.Request.Url.AbsolutePath, out answer) ? 200 : 404;
            context.Response.OutputStream.Write(answer ?? new byte[0], 0, answer?.Length ?? 0);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
