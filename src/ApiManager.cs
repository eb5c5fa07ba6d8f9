/*
 * Sends the requests described by Request values and hands back promises that are settled from the
 * JSON reply. SendRequest builds a UnityWebRequest from the request's URL, method and parameters.
 * It adds credential headers when needed and runs _SendRequest as a coroutine on the shared
 * instance, creating that instance on first use. The coroutine waits for the reply, parses it as
 * ApiResponse<T>, and either resolves with the result or rejects with the server message or
 * transport error.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using RSG;
using System.Collections.Generic;
using System;

public class ApiManager : MonoBehaviour
{
    [Header("Host Path")]
    public string PhpHostPath;
    public string SecretKey = "123456";
    public string Admin = "Admin";
    private static ApiManager _instance;

    [Header("Request Pathes")]
    public string LoginPhp = "bl_Login";    
    public string RegisterPhp = "bl_Register";
    public string SaveInfoPhp = "bl_SaveInfo";
    public string RankingPhp = "bl_GetTop";
    public string GetIpPhp = "bl_GetIP";
    public string BanListPhp = "bl_BanList";
    public string BanPhp = "bl_Ban";
    public string RequestUserPhp = "bl_RequestUser";

    /// <summary>
    /// Creates a new GameObject carrying the component when none exists, so the static calls work
    /// without one placed in a scene.
    /// </summary>
    public static ApiManager Instance 
    {
        get 
        {
            if (_instance == null)
            {
                var gameObject = new GameObject("ApiManager");
                _instance = gameObject.AddComponent<ApiManager>();
            }

            return _instance;
        }
    }

    void Awake () 
    {
		// Any later ApiManager destroys its own GameObject so only one stays; the kept one
		// survives scene loads.
		if (_instance != null && _instance != this)
        {
			Destroy(this.gameObject);
			return;
		}
        
        else 
        {
			DontDestroyOnLoad (this);
			_instance = this;
		}
	}

    public static IPromise<T> SendRequest<T>(Request rq, Dictionary<string, string> parameters = null) where T : class
    {
        
        var url = rq.url();
        UnityWebRequest request;

        // With no parameters the request is a GET, even when type() says POST.
        if (parameters != null)
        {
            var type = rq.type();
            switch (type)
            {
                case RequestType.get:
                    // Values are escaped and keys are added as they are: {name: "a b", id: "7"}
                    // gives ?name=a%20b&id=7, and an empty dictionary leaves a bare ?.
                    string pStr = "?";
                    foreach (var p in parameters)
                        pStr += p.Key + "=" + Uri.EscapeDataString(p.Value) + "&";
                    pStr = pStr.TrimEnd('&');
                    url += pStr;

                    request = UnityWebRequest.Get(url);
                    break;

                default:
                    Debug.Log("params: " + parameters.ToString());

                    // The parameters are sent as form fields in the body.
                    request = UnityWebRequest.Post(url, parameters);
                    break;
            }
        }
        else 
        {
            request = UnityWebRequest.Get(url);
        }

        if (rq.authorizationReqired())
        {
            _AddAuthorization(request);
        }

        Debug.Log("url: " + url);

        var promise = new Promise<T>();
        // The promise is returned before the reply arrives; going through Instance here creates
        // the manager if none exists.
        Instance.StartCoroutine(Instance._SendRequest<T>(request, promise));

        return promise;
    }

    IEnumerator _SendRequest<T>(UnityWebRequest rq, Promise<T> pr) where T : class
    {
        yield return rq.SendWebRequest();
        Debug.Log("response: " + rq.responseCode);
        // No reply at all (the service unreachable): reject, or the promise never settles.
        if (string.IsNullOrEmpty(rq.downloadHandler.text))
        {
            pr.Reject(new Exception(rq.error));
            yield break;
        }

        // The body is parsed whatever the HTTP code, so the JSON status field alone decides
        // success. A body that is not JSON, such as an error page, rejects.
        ApiResponse<T> response;
        try
        {
            response = JsonUtility.FromJson<ApiResponse<T>>(rq.downloadHandler.text);
        }
        catch (Exception e)
        {
            pr.Reject(e);
            yield break;
        }
        if (response.Status == ResponseStatus.success)
        {
            Debug.Log("request succeeded");
            // The result can be null when ApiResponse has dropped an incomplete ResponseObject.
            pr.Resolve(response.result);
        }
        else
        {
            Debug.Log("request failed: " + response.message);
            pr.Reject(new Exception(response.message));
        }
    }

    static void _AddAuthorization(UnityWebRequest rq)
    {
        // Credentials are loaded on each authorized request rather than kept here.
        UserCredentials uc = UserCredentials.Load();

        rq.SetRequestHeader("uid", uc.id.ToString());
        rq.SetRequestHeader("Authorization", "Bearer " + uc.token);
    }
}
