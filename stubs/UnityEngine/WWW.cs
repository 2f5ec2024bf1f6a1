// Stand-in for Unity's WWW and WWWForm: real HTTP through HttpClient; a coroutine waits on it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace UnityEngine {
    public class WWWForm {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
    }

    public class WWW : CustomYieldInstruction, IDisposable {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        volatile bool done;
        public string url { get; private set; }
        public string text { get; private set; } = "";
        public byte[] bytes { get; private set; } = new byte[0];
        public string error { get; private set; }
        public override bool keepWaiting { get { return !done; } }

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form) {
            this.url = url;
            HttpContent body = form == null ? null : new FormUrlEncodedContent(form.fields);
            Send(form == null ? new HttpRequestMessage(HttpMethod.Get, url) : new HttpRequestMessage(HttpMethod.Post, url) { Content = body });
        }

        async void Send(HttpRequestMessage request) {
            try {
                using (HttpResponseMessage response = await client.SendAsync(request)) {
                    bytes = await response.Content.ReadAsByteArrayAsync();
                    text = Encoding.UTF8.GetString(bytes);
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e) { error = e.Message; }
            done = true;
        }

        public void LoadImageIntoTexture(Texture2D texture) { texture.LoadImage(bytes); }
        /// <summary>
        /// Dispose does nothing here and the request runs on, unlike Unity, where disposing a WWW
        /// aborts its download.
        /// </summary>
        public void Dispose() { }
    }
}
