// ApiManager's requests reach the web stand-in as it builds them; the rules of the replies it reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using PropHunt;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its own World and disposes it at the end; requests go to the service the World
/// answers with at World.ApiUrl, and every request and its url are recorded in world.Log.
/// </summary>
public class ApiTests
{
    /// <summary>
    /// Turns ApiManager's callback reply into a plain result. Then stores the value and Catch
    /// stores the exception; each also sets done, and RunUntil pumps frames until either has run.
    /// The class constraint lets value start as null, so a rejected request returns (null, error).
    /// </summary>
    static (T value, Exception error) Send<T>(World world, Request rq, Dictionary<string, string> args = null) where T : class
    {
        T value = null;
        Exception error = null;
        bool done = false;
        ApiManager.SendRequest<T>(rq, args).Then(x => { value = x; done = true; }).Catch(e => { error = e; done = true; });
        // If RunUntil reports false, the test fails here with the request's name, before any
        // caller reads a half-filled tuple.
        Assert.True(world.RunUntil(() => done), "no reply to " + rq);
        return (value, error);
    }

    [Fact]
    public void RequestsReachTheServiceInTheFormsApiManagerBuilds()
    {
        using var world = new World();

        // A GET without parameters, through the game's own inspector entry.
        var test = new GameObject("ApiTest").AddComponent<ApiTest>();
        // Request.getName is sent through ApiTest's own SendRequest, and the wait below ends once
        // its status text is no longer empty.
        test.request = Request.getName;
        test.SendRequest();
        Assert.True(world.RunUntil(() => test.status != string.Empty));
        // The log line pins the exact url getName maps to, with no query string and a trailing
        // newline.
        Assert.Contains("url: " + World.ApiUrl + "/name/getnew\n", world.Log);

        // A POST form: the service registers the name it reads from the form.
        var (user, error) = Send<PlayerInfo>(world, Request.register, new Dictionary<string, string> { ["name"] = "Tester" });
        Assert.Null(error);
        Assert.Equal("Tester", user.username);
        // The service hands a new player a positive uid, a non-empty token and some starting
        // money.
        Assert.True(user.uid > 0 && user.token.Length > 0 && user.money > 0);

        // Authorized requests carry uid and the bearer token from the saved credentials; a GET query goes on the url.
        UserCredentials.Save(user.uid, user.token);
        var (profile, _) = Send<PlayerInfo>(world, Request.profile, new Dictionary<string, string> { ["a"] = "1", ["b"] = "x y&c=3" });
        // Query values are escaped, so the value "x y&c=3" becomes x%20y%26c%3D3 and cannot split
        // into extra parameters. The two parameters keep the order they were added in.
        Assert.Contains("url: " + World.ApiUrl + "/user/my?a=1&b=x%20y%26c%3D3\n", world.Log);
        // The profile read back with the saved credentials matches the registration field for
        // field.
        Assert.Equal((user.uid, "Tester", user.money), (profile.uid, profile.username, profile.money));
        // gameConfig needs no parameters, and the service's match time comes back as 300.
        var (config, _) = Send<GameConfigServer>(world, Request.gameConfig);
        Assert.Equal(300, config.matchTime);

        // The reply's status decides: a POST request sent without parameters goes as GET with no form, and a
        // request the service does not serve, both reject with the service's message.
        Assert.Equal("name is required", Send<PlayerInfo>(world, Request.register).error.Message);
        // login sent with a parameter still rejects, because the service has no handler for it;
        // the reply type does not matter here.
        Assert.Equal("unknown request", Send<string>(world, Request.login, new Dictionary<string, string> { ["x"] = "1" }).error.Message);
    }

    // Something else on the service's address answers with an error page.
    [Fact]
    public void AReplyThatIsNotJsonRejects()
    {
        using var world = new World();
        // The service must release its address first so that the listener below can bind the same
        // prefix.
        World.StopApi();
        var page = new HttpListener();
        page.Prefixes.Add(World.ApiUrl + "/");
        page.Start();
        try
        {
            // Only the first request is answered, with status 502 and an HTML body that cannot be
            // parsed as the expected JSON.
            page.GetContextAsync().ContinueWith(t =>
            {
                t.Result.Response.StatusCode = 502;
                t.Result.Response.OutputStream.Write(Encoding.UTF8.GetBytes("<html>Bad Gateway</html>"));
                t.Result.Response.Close();
            });
            // Only the error is checked; any value returned alongside it is not looked at.
            Assert.NotNull(Send<object>(world, Request.ping).error);
        }
        finally
        {
            // The listener is closed and the service started again whether or not the assert
            // passed.
            page.Close();
            World.StartApi();
        }
    }

    /// <summary>
    /// Two bad pairs: the real uid with the token "bad", and a uid shifted by 99 with the real
    /// token.
    /// </summary>
    [Theory]
    [InlineData(0, "bad")]
    [InlineData(99, null)]
    public void AProfileWithWrongCredentialsIsRefused(int uidShift, string token)
    {
        using var world = new World();
        var (user, _) = Send<PlayerInfo>(world, Request.register, new Dictionary<string, string> { ["name"] = "Tester" });
        // A null token falls back to the real one through ??, so (0, "bad") saves (uid, "bad") and
        // (99, null) saves (uid + 99, user.token).
        UserCredentials.Save(user.uid + uidShift, token ?? user.token);
        var (profile, error) = Send<PlayerInfo>(world, Request.profile);
        Assert.Null(profile);
        // A refusal carries no value, only the service's message.
        Assert.Equal("not authorized", error.Message);
    }

    /// <summary>
    /// "success" reads as success, and "error" and any other word such as "ok" read as error. A
    /// result without username is dropped even on success, while an empty username still counts as
    /// present.
    /// </summary>
    [Theory]
    [InlineData("{\"status\":\"success\",\"message\":\"ok\",\"result\":{\"username\":\"A\",\"uid\":3}}", ResponseStatus.success, true)]
    [InlineData("{\"status\":\"error\",\"message\":\"no\",\"result\":{\"username\":\"A\"}}", ResponseStatus.error, true)]
    [InlineData("{\"status\":\"ok\",\"message\":\"?\",\"result\":{\"username\":\"A\"}}", ResponseStatus.error, true)]
    [InlineData("{\"status\":\"success\",\"message\":\"ok\",\"result\":{\"uid\":3}}", ResponseStatus.success, false)]
    [InlineData("{\"status\":\"success\",\"message\":\"ok\",\"result\":{\"username\":\"\",\"uid\":3}}", ResponseStatus.success, true)]
    public void ApiResponseReadsTheStatusAndDropsAResultMissingARequiredField(string json, ResponseStatus status, bool hasResult)
    {
        var response = JsonUtility.FromJson<ApiResponse<PlayerInfo>>(json);
        // Status is the enum read from the JSON's status text; result is the deserialized payload,
        // or null when it was dropped.
        Assert.Equal(status, response.Status);
        Assert.Equal(hasResult, response.result != null);
    }

    /// <summary>
    /// Codes 0 to 3 map to their own status, and any other code, such as 7, reads as normal.
    /// </summary>
    [Theory]
    [InlineData(0, UserStatus.normal)]
    [InlineData(1, UserStatus.banned)]
    [InlineData(2, UserStatus.admin)]
    [InlineData(3, UserStatus.moder)]
    [InlineData(7, UserStatus.normal)]
    public void PlayerInfoMapsTheNumericStatus(int status, UserStatus expected)
    {
        Assert.Equal(expected, JsonUtility.FromJson<PlayerInfo>("{\"username\":\"A\",\"status\":" + status + "}").Status);
    }

    /// <summary>
    /// Defaults plus two overrides that both name scene 4: the first sets matchTime to 420.7 and
    /// teamRatio to 0.25, and the second would set lobbyTime to 1.
    /// </summary>
    const string Config = "{\"lobbyTime\":30,\"startDelay\":20,\"matchTime\":300,\"matchResults\":10,\"personalResults\":5,"
        + "\"teamRatio\":0.5,\"maxRoomPlayers\":10,\"minGamePlayers\":2,\"overrides\":["
        + "{\"sceneId\":4,\"values\":[{\"key\":\"matchTime\",\"value\":420.7},{\"key\":\"teamRatio\",\"value\":0.25}]},"
        + "{\"sceneId\":4,\"values\":[{\"key\":\"lobbyTime\",\"value\":1}]}]}";

    /// <summary>
    /// Scene 4 gets matchTime 420, because 420.7 is cut to an int, not rounded to 421. Its
    /// lobbyTime stays 30, because only the first override for the scene applies. Scene 1 has no
    /// override and gets the defaults.
    /// </summary>
    [Theory]
    [InlineData(4, 420, 30, 0.25f)]
    [InlineData(1, 300, 30, 0.5f)]
    public void GameConfigServerAppliesTheFirstOverrideOfTheSceneToACopy(int scene, int matchTime, int lobbyTime, float teamRatio)
    {
        var server = JsonUtility.FromJson<GameConfigServer>(Config);
        var config = server.GetConfigForScene(scene);
        // startDelay is never overridden, so it stays 20 in both cases.
        Assert.Equal((matchTime, lobbyTime, teamRatio, 20), (config.matchTime, config.lobbyTime, config.teamRatio, config.startDelay));
        // The defaults still show 300 and 0.5 after the scene config was built, so the override
        // went to a copy.
        Assert.Equal((300, 0.5f), (server.GetDefaultConfig().matchTime, server.GetDefaultConfig().teamRatio));

        var props = server.RoomProps(scene);
        // Exactly six keys are set; teamRatio and maxRoomPlayers never become room properties.
        Assert.Equal(new[] { "LobbyTime", "MatchResult", "MinPlayers", "PersResult", "RoundTime", "StartDelay" }, props.Keys.Cast<string>().OrderBy(k => k));
        // RoundTime comes from matchTime, MatchResult from matchResults, PersResult from
        // personalResults and MinPlayers from minGamePlayers, each as an int and using the scene's
        // config.
        Assert.Equal((matchTime, lobbyTime, 20, 10, 5, 2),
            ((int)props["RoundTime"], (int)props["LobbyTime"], (int)props["StartDelay"], (int)props["MatchResult"], (int)props["PersResult"], (int)props["MinPlayers"]));
    }
}
