// Stand-in for UnityEngine.WWW and WWWForm (engine core): a real HTTP request on System.Net.Http, polled with isDone.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        internal readonly List<Tuple<string, byte[], string, string>> files = new List<Tuple<string, byte[], string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            files.Add(Tuple.Create(fieldName, contents ?? new byte[0], fileName, mimeType));
        }

        public void AddBinaryData(string fieldName, byte[] contents)
        {
            AddBinaryData(fieldName, contents, "file.dat", "application/octet-stream");
        }

        internal HttpContent ToContent()
        {
            // Fields are always sent as multipart/form-data in this stub, unlike Unity's WWWForm,
            // which uses application/x-www-form-urlencoded when no binary data was added.
            MultipartFormDataContent content = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> f in fields) content.Add(new StringContent(f.Value, Encoding.UTF8), f.Key);
            foreach (Tuple<string, byte[], string, string> f in files)
            {
                ByteArrayContent bytes = new ByteArrayContent(f.Item2);
                if (!string.IsNullOrEmpty(f.Item4)) bytes.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.Item4);
                content.Add(bytes, f.Item1, f.Item3);
            }
            return content;
        }
    }

    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        readonly Task task;
        byte[] body = new byte[0];
        string errorText;

        public WWW(string url) : this(url, (WWWForm)null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            task = Run(url, form);
        }

        async Task Run(string address, WWWForm form)
        {
            try
            {
                HttpResponseMessage response = form == null
                    ? await client.GetAsync(address).ConfigureAwait(false)
                    : await client.PostAsync(address, form.ToContent()).ConfigureAwait(false);
                body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                errorText = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
        }

        public bool isDone { get { return task.IsCompleted; } }

        /// <summary>
        /// progress and uploadProgress stay at 0 until the request ends and then jump to 1 in this
        /// stub, unlike Unity, which reports the fraction sent or received so far.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }

        public float uploadProgress { get { return isDone ? 1f : 0f; } }

        public string error { get { return isDone ? errorText : null; } }

        public string text { get { return isDone ? Encoding.UTF8.GetString(body) : string.Empty; } }

        public override bool keepWaiting { get { return !isDone; } }
    }
}
