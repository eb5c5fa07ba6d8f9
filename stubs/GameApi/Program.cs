// Stand-in for the game's web service: the requests of RequestExtension that the game sends, on loopback, data from config.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

if (args.Length != 1 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: dotnet run --project stubs/GameApi -- PORT");
    return 1;
}

GameApiServer.Start(port).WaitForShutdown();
return 0;

public static class GameApiServer
{
    // Each start has its own user store (GAME_API_USERS: one kept in a file); port 0 takes a free port (read it from app.Urls).
    public static WebApplication Start(int port)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.IncludeFields = true);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        new GameApi(Path.Combine(AppContext.BaseDirectory, "config.json")).Map(app);
        app.Start();
        return app;
    }
}

class GameApi
{
    // Post-type requests come as GET when the game sends them without parameters.
    private static readonly string[] _getPost = { "GET", "POST" };
    private readonly JsonNode _config;
    private readonly Dictionary<int, User> _users = new Dictionary<int, User>();
    // GAME_API_USERS, when set, names a file that keeps the users across restarts, as the service's database does.
    private readonly string _usersFile = Environment.GetEnvironmentVariable("GAME_API_USERS");
    private static readonly JsonSerializerOptions _fields = new JsonSerializerOptions { IncludeFields = true };

    public GameApi(string configPath)
    {
        _config = JsonNode.Parse(File.ReadAllText(configPath));
        if (File.Exists(_usersFile))
        {
            _users = JsonSerializer.Deserialize<Dictionary<int, User>>(File.ReadAllText(_usersFile), _fields);
        }
    }

    public void Map(WebApplication app)
    {
        app.MapGet("/ping", () => Ok(null));
        app.MapGet("/name/getnew", () => Ok(Pick("first") + Pick("second") + Random.Shared.Next(10, 100)));
        app.MapMethods("/user/register", _getPost, Register);
        app.MapGet("/user/my", (HttpRequest r) => Authorized(r, (user, form) => Ok(user)));
        app.MapMethods("/event/gameend", _getPost, (HttpRequest r) => Authorized(r, GameEnd));
        app.MapMethods("/event/takeskin", _getPost, (HttpRequest r) => Authorized(r, TakeSkin));
        app.MapMethods("/action", _getPost, (HttpRequest r) => Authorized(r, Buy));
        app.MapGet("/config", (HttpRequest r) => Authorized(r, (user, form) => Ok(new { gameplay = _config["gameplay"], prices = _config["prices"] })));
        foreach (var key in new[] { "gameplay", "prices", "adverts" })
        {
            app.MapGet("/config/" + key, (HttpRequest r) => Authorized(r, (user, form) => Ok(_config[key])));
        }

        app.MapFallback(() => Error("unknown request"));
    }

    #region Requests

    private async Task<IResult> Register(HttpRequest request)
    {
        var name = (await Form(request))["name"].ToString().Trim();
        if (name.Length == 0)
        {
            return Error("name is required");
        }

        lock (_users)
        {
            var user = new User { Uid = _users.Count + 1, Token = Guid.NewGuid().ToString("N"), Username = name, Money = (int)_config["startMoney"] };
            _users.Add(user.Uid, user);
            SaveUsers();
            return Ok(user);
        }
    }

    // team "0" is the props' team (Delta), "1" the hunters'; the reward amounts are indexed the same way.
    private IResult GameEnd(User user, IFormCollection form)
    {
        if (!Flag(form, "team", out var team) || !Flag(form, "win", out var win) || !Flag(form, "alive", out var alive))
        {
            return Error("team, win and alive must be 0 or 1");
        }

        int.TryParse(form["kills"], out var kills);
        var amounts = _config["rewards"];
        var outcome = win == 1 ? "win" : "lose";
        var rewards = new List<Reward> { new Reward(outcome, true, (int)amounts[outcome][team]) };
        if (alive == 1)
        {
            rewards.Add(new Reward("alive", true, (int)amounts["alive"]));
        }

        if (kills > 0)
        {
            rewards.Add(new Reward("kills x" + kills, true, kills * (int)amounts["kill"]));
        }

        user.Money += rewards.Sum(x => x.Value);
        if (team == 0)
        {
            user.PropGames++;
            user.PropWins += win;
            user.PropAlive += alive;
            user.PropDeath += 1 - alive;
        }
        else
        {
            user.HuntGames++;
            user.HuntWins += win;
            user.HuntAlive += alive;
            user.HuntKills += Math.Max(kills, 0);
        }

        return Ok(rewards);
    }

    private IResult TakeSkin(User user, IFormCollection form)
    {
        return int.TryParse(form["skinCost"], out var cost) && cost >= 0 ? Spend(user, "skin", cost) : Error("skinCost is required");
    }

    private IResult Buy(User user, IFormCollection form)
    {
        int.TryParse(form["eventId"], out var id);
        var product = _config["prices"].AsArray().FirstOrDefault(p => (int)p["id"] == id);
        return product == null ? Error("unknown eventId") : Spend(user, (string)product["name"], (int)product["price"]);
    }

    #endregion

    #region Helpers

    private async Task<IResult> Authorized(HttpRequest request, Func<User, IFormCollection, IResult> handle)
    {
        var form = await Form(request);
        lock (_users)
        {
            if (int.TryParse(request.Headers["uid"].ToString(), out var uid) && _users.TryGetValue(uid, out var user)
                && request.Headers.Authorization == "Bearer " + user.Token)
            {
                var result = handle(user, form);
                SaveUsers();
                return result;
            }
        }

        return Error("not authorized");
    }

    private void SaveUsers()
    {
        if (_usersFile != null)
        {
            File.WriteAllText(_usersFile, JsonSerializer.Serialize(_users, _fields));
        }
    }

    private static IResult Spend(User user, string label, int cost)
    {
        if (user.Money < cost)
        {
            return Error("not enough money");
        }

        user.Money -= cost;
        return Ok(new[] { new Reward(label, false, cost) });
    }

    private string Pick(string list)
    {
        var words = _config["names"][list].AsArray();
        return (string)words[Random.Shared.Next(words.Count)];
    }

    private static async Task<IFormCollection> Form(HttpRequest request)
    {
        return request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
    }

    private static bool Flag(IFormCollection form, string key, out int value)
    {
        return int.TryParse(form[key], out value) && value is 0 or 1;
    }

    private static IResult Ok(object result) => Reply("success", "ok", result);

    private static IResult Error(string message) => Reply("error", message, null);

    // Property names as the game's ApiResponse fields read them.
    private static IResult Reply(string status, string message, object result) => Results.Json(new { status, message, result });

    #endregion
}

// Serialized camelCase: the fields of the game's PlayerInfo.
class User
{
    public int Uid, Money, PropGames, PropWins, PropAlive, PropDeath, HuntGames, HuntWins, HuntKills, HuntAlive;
    public string Username, Token;
}

record Reward(string Label, bool Increase, int Value);
