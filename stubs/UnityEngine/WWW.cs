// Stands in for UnityEngine.WWW: a real HTTP GET (System.Net.Http), started in the constructor on a background task.
// A coroutine can yield it: it keeps waiting until the request ends. On failure "error" holds the reason and "text"
// is empty. "texture" wraps the downloaded bytes in a Texture2D (the image is not decoded).
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private volatile bool _done;
        private byte[] _bytes;
        private string _error;

        public WWW(string url)
        {
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = await _client.GetAsync(url))
                    {
                        _bytes = await response.Content.ReadAsByteArrayAsync();
                        if (!response.IsSuccessStatusCode)
                        {
                            _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                }
                catch (Exception e)
                {
                    _error = e.Message;
                }
                _done = true;
            });
        }

        public bool isDone
        {
            get { return _done; }
        }

        public override bool keepWaiting
        {
            get { return !_done; }
        }

        public string error
        {
            get { return _done ? _error : null; }
        }

        public byte[] bytes
        {
            get { return _done && _bytes != null ? _bytes : new byte[0]; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        public Texture2D texture
        {
            get
            {
                var result = new Texture2D(2, 2);
                result.LoadImage(bytes);
                return result;
            }
        }
    }
}
