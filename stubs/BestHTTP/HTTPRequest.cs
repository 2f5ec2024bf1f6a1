// Stand-in for BestHTTP: real HTTP through one shared HttpClient (a POST sends its fields as a form); callbacks run on the main thread in the next frame.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP {
    public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch }

    // Ordered: every state from Finished on is an end state.
    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse {
        readonly byte[] data;
        internal HTTPResponse(int statusCode, byte[] data) { StatusCode = statusCode; this.data = data; }
        public int StatusCode { get; private set; }
        public string DataAsText { get { return data == null ? null : Encoding.UTF8.GetString(data); } }
    }

    public class HTTPRequest {
        static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        static readonly HashSet<HTTPRequest> inFlight = new HashSet<HTTPRequest>();
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        readonly Uri uri;
        readonly HTTPMethods method;
        readonly OnRequestFinishedDelegate callback;
        CancellationTokenSource cancel;

        // A new start of the player drops what is still on its way, with no callbacks.
        static HTTPRequest() {
            Engine.Resetting += () => {
                foreach (HTTPRequest r in new List<HTTPRequest>(inFlight)) { r.State = HTTPRequestStates.Aborted; r.cancel.Cancel(); }
                inFlight.Clear();
            };
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback) {
            this.uri = uri;
            method = methodType;
            this.callback = callback;
        }

        public object Tag { get; set; }
        public HTTPRequestStates State { get; private set; }
        public Exception Exception { get; private set; }
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }

        public void Send() {
            var message = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), uri);
            if (method != HTTPMethods.Get && method != HTTPMethods.Head) message.Content = new FormUrlEncodedContent(fields);
            // The token limits the send and the body read together; every cancellation ends as
            // TimedOut, and this stub never sets ConnectionTimedOut, which BestHTTP gives when
            // connecting is too slow.
            cancel = new CancellationTokenSource(Timeout);
            State = HTTPRequestStates.Processing;
            inFlight.Add(this);
            CancellationToken token = cancel.Token;
            Task.Run(async () => {
                HTTPResponse response = null;
                Exception error = null;
                HTTPRequestStates end = HTTPRequestStates.Finished;
                try {
                    using (HttpResponseMessage answer = await client.SendAsync(message, token))
                        response = new HTTPResponse((int)answer.StatusCode, await answer.Content.ReadAsByteArrayAsync(token));
                }
                catch (OperationCanceledException e) { error = new TimeoutException("No answer from " + uri + " within " + Timeout.TotalSeconds + " s", e); end = HTTPRequestStates.TimedOut; }
                catch (Exception e) { error = e; end = HTTPRequestStates.Error; }
                Engine.Post(() => Finish(end, response, error));
            });
        }

        // Stops the request; its callback runs in the next frame with no response.
        public void Abort() {
            if (State >= HTTPRequestStates.Finished) return;
            State = HTTPRequestStates.Aborted;
            if (cancel != null) cancel.Cancel();
            inFlight.Remove(this);
            Engine.Post(() => callback?.Invoke(this, null));
        }

        // On the main thread: an aborted request has had its callback already.
        void Finish(HTTPRequestStates end, HTTPResponse response, Exception error) {
            // A request already Aborted, by Abort or Engine.Resetting, drops the worker thread's
            // late result, so its callback runs at most once and never after a reset.
            if (State >= HTTPRequestStates.Finished) return;
            inFlight.Remove(this);
            State = end;
            Exception = error;
            callback?.Invoke(this, response);
        }
    }
}
