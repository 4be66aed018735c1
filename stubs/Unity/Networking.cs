// Stand-in for Unity's UnityWebRequest (not Unity's code): a multipart form POST or a GET done for real with
// the runtime's HttpClient, which honours the standard http_proxy setting.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        string sectionData { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public string sectionName { get; }
        public string sectionData { get; }

        public MultipartFormDataSection(string name, string data)
        {
            sectionName = name;
            sectionData = data;
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequest
    {
        static readonly HttpClient client = new HttpClient();
        Func<Task<HttpResponseMessage>> send;

        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            var form = new MultipartFormDataContent();
            multipartFormSections.ForEach(s => form.Add(new StringContent(s.sectionData), s.sectionName));
            return new UnityWebRequest { send = () => client.PostAsync(uri, form) };
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { send = () => client.GetAsync(uri) };

        public AsyncOperation SendWebRequest()
        {
            var operation = new AsyncOperation();
            // Runs the request on a thread-pool task, so isDone and the result properties change
            // from that thread at any moment, not inside a frame of Unity's player loop as in
            // Unity.
            Task.Run(async () =>
            {
                try
                {
                    HttpResponseMessage response = await send();
                    downloadHandler.text = await response.Content.ReadAsStringAsync();
                    isHttpError = !response.IsSuccessStatusCode;
                    error = isHttpError ? $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}" : null;
                }
                catch (Exception e)
                {
                    isNetworkError = true;
                    error = e.Message;
                }
                operation.isDone = true;
            });
            return operation;
        }
    }
}
