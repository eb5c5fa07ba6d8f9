// Stand-in for Unity's UnityWebRequest: real HTTP through HttpClient, done when the reply arrives.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking;

public class DownloadHandler
{
    public string text { get; internal set; }
}

public class UnityWebRequestAsyncOperation : AsyncOperation { }

public class UnityWebRequest
{
    static readonly HttpClient _client = new();
    readonly HttpRequestMessage _message;

    UnityWebRequest(HttpMethod method, string url, HttpContent content)
    {
        _message = new HttpRequestMessage(method, url) { Content = content };
    }

    public long responseCode { get; private set; }
    public string error { get; private set; }
    public DownloadHandler downloadHandler { get; } = new();

    public static UnityWebRequest Get(string uri) => new UnityWebRequest(HttpMethod.Get, uri, null);
    public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields) => new UnityWebRequest(HttpMethod.Post, uri, new FormUrlEncodedContent(formFields));

    public void SetRequestHeader(string name, string value) => _message.Headers.TryAddWithoutValidation(name, value);

    public UnityWebRequestAsyncOperation SendWebRequest()
    {
        var op = new UnityWebRequestAsyncOperation();
        // Here the request finishes on a thread-pool thread at any moment; Unity completes its web
        // requests on the main thread.
        Task.Run(async () =>
        {
            try
            {
                using var reply = await _client.SendAsync(_message);
                responseCode = (long)reply.StatusCode;
                downloadHandler.text = await reply.Content.ReadAsStringAsync();
                if (!reply.IsSuccessStatusCode)
                {
                    error = "HTTP/1.1 " + responseCode + " " + reply.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            op._done = true;
        });
        return op;
    }
}
