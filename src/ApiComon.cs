/*
 * Maps each Request value to its endpoint path, its HTTP method and whether it needs credentials,
 * and turns JSON replies into ApiResponse objects. ApiManager reads these extensions when it
 * builds a request: url() joins the base address with path(), type() picks GET or POST, and
 * authorizationReqired() decides whether credential headers are added. ApiResponse converts the
 * reply's status string to ResponseStatus after deserialization and drops a ResponseObject result
 * whose required fields came back empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public enum Request 
{
    profile,
    login,
    register,
    search,
    getName,
    changeName,
    gameEnd,
    takeSkin,
    action,
    unlockSkin,
    unlockWeapon,
    ping,
    overallConfig,
    gameConfig,
    pricesConfig,
    shopConfig,
    advertConfig
}

public enum RequestType 
{
    get,
    post
}

public enum ResponseStatus 
{
    error,
    success
}

public enum UserStatus 
{
    normal,
    banned,
    admin,
    moder
}

public static class RequestExtension 
{
    /// <summary>
    /// Read once, when the class is first used; without the GAME_API_URL environment variable a
    /// built-in default address is used.
    /// </summary>
    private static string _baseUrl = System.Environment.GetEnvironmentVariable("GAME_API_URL") ?? "https://game-api.example";

    /// <summary>
    /// Every Request member has an entry, so only a value outside the enum reaches the throw in
    /// path().
    /// </summary>
    private static Dictionary<Request, string> _pathes = new Dictionary<Request, string>()
    {
        {Request.profile,       "/user/my"},
        {Request.login,         "/user/login"},
        {Request.register,      "/user/register"},
        {Request.search,        "/user/search"},
        {Request.getName,       "/name/getnew"},
        {Request.changeName,    "/name/change"},
        {Request.gameEnd,       "/event/gameend"},
        {Request.takeSkin,      "/event/takeskin"},
        {Request.action,        "/action"},
        {Request.unlockSkin,    "/skin/unlock"},
        {Request.unlockWeapon,  "/weapon/unlock"},

        {Request.ping,          "/ping"},
        {Request.overallConfig, "/config"},
        {Request.gameConfig,    "/config/gameplay"},
        {Request.pricesConfig,  "/config/prices"},
        {Request.shopConfig,    "/config/shop"},
        {Request.advertConfig,  "/config/adverts"}
    };

    public static string path(this Request rq)
    {
        if (!_pathes.ContainsKey(rq))
        {
            throw new Exception("not found path for request: " + rq);
        }
        
        return _pathes[rq];
    }

    /// <summary>
    /// No separator is added: for Request.login the result is the base address followed directly by
    /// /user/login, so the base must not end in a slash.
    /// </summary>
    public static string url(this Request rq)
    {
        return _baseUrl + rq.path();
    }

    /// <summary>
    /// Every enum member is listed, so only an integer cast outside the enum reaches the throw.
    /// </summary>
    public static RequestType type(this Request rq)
    {
        switch (rq)
        {
            case Request.profile:
            case Request.search:
            case Request.getName:
            case Request.ping:
            case Request.overallConfig:
            case Request.gameConfig:
            case Request.pricesConfig:
            case Request.shopConfig:
            case Request.advertConfig:
                return RequestType.get;

            case Request.login:
            case Request.register:
            case Request.changeName:
            case Request.gameEnd:
            case Request.takeSkin:
            case Request.action:
            case Request.unlockSkin:
            case Request.unlockWeapon:
                return RequestType.post;

            default:
                throw new ArgumentOutOfRangeException("rq");
        }
    }
    
    /// <summary>
    /// Only login, register, getName and ping fall to the default and go without credentials; the
    /// rest, including every config request, require them.
    /// </summary>
    public static bool authorizationReqired(this Request rq)
    {
        switch (rq)
        {
            case Request.profile:
            case Request.search:
            case Request.changeName:
            case Request.gameEnd:
            case Request.takeSkin:
            case Request.action:
            case Request.unlockSkin:
            case Request.unlockWeapon:

            case Request.overallConfig:
            case Request.gameConfig:
            case Request.pricesConfig:
            case Request.shopConfig:
            case Request.advertConfig:
                return true;

            default:
                return false;

        }
    }
}

public class ApiResponse<T> : UnityEngine.ISerializationCallbackReceiver where T : class
{
    public ResponseStatus Status;
    [SerializeField] //serialize back to a string in OnAfterDeserialize
    private string status;
    public string message;
    public T result;

    void UnityEngine.ISerializationCallbackReceiver.OnBeforeSerialize()
    {
        
    }

    void UnityEngine.ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        // Any other or missing string leaves Status unchanged; with no Status key in the JSON that
        // is error, the enum's zero value, and ApiManager then rejects.
        if (status == "success")
        {
            Status = ResponseStatus.success;
        } 
        else if (status == "error") 
        {
            Status = ResponseStatus.error;
        }

        // A ResponseObject result whose InitRequired fields are still at their defaults is
        // replaced with null, so a caller gets null instead of a half-filled object.
        if (this.result is ResponseObject && !(this.result as ResponseObject).initialized) 
        {
            this.result = null;
        }
        
    }
}
