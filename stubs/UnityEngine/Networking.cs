//stand-in for Unity's web requests; the setting WEB_HOSTS ("host=address:port ...") sends a listed host's requests to the address given
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection { }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        internal readonly string name, data;
        public MultipartFormDataSection(string name, string data) { this.name = name; this.data = data; }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequest
    {
        string url;
        List<IMultipartFormSection> form;
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections) => new UnityWebRequest { url = uri, form = multipartFormSections };

        public AsyncOperation SendWebRequest()
        {
            var operation = new AsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    var http = new HttpClient(new HttpClientHandler { UseProxy = false });
                    var content = new MultipartFormDataContent();
                    // Unity also accepts file sections; here any section that is not a
                    // MultipartFormDataSection fails the cast, and the catch below reports it as a
                    // network error.
                    form?.Cast<MultipartFormDataSection>().ToList().ForEach(s => content.Add(new StringContent(s.data), "\"" + s.name + "\""));
                    HttpResponseMessage response = await (form == null ? http.GetAsync(Route(url)) : http.PostAsync(Route(url), content));
                    downloadHandler.text = await response.Content.ReadAsStringAsync();
                    isHttpError = !response.IsSuccessStatusCode;
                    if (isHttpError) error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e)
                {
                    isNetworkError = true;
                    error = e.GetBaseException().Message;
                }
                operation.done = true;
            });
            return operation;
        }

        static string Route(string url)
        {
            var uri = new UriBuilder(url);
            foreach (string[] pair in (Environment.GetEnvironmentVariable("WEB_HOSTS") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=')))
                if (pair[0] == uri.Host)
                {
                    var to = new Uri("http://" + pair[1]);
                    uri.Host = to.Host;
                    uri.Port = to.Port;
                }
            return uri.ToString();
        }
    }
}
