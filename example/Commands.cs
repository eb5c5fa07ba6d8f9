// The host's commands: one a line, run between frames on the main loop thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Reads typed lines, splits them into words and runs the named action against the live scene and
/// the in-process Photon server, printing any failure as an error line instead of throwing. A
/// command can reflect into components and static types, drive UI fields and pointer handlers,
/// press keys and axes through EngineHost, or add rooms, remote players, properties and RPCs
/// through PhotonServer. Three pieces of state carry over between lines: `_wait` holds back further
/// commands until `Ready`, `_held` keeps keys down for a number of frames, and `_players` remembers
/// remote players by nick. The host should call `Run` only while `Ready` is true and call
/// `AfterFrame` once after every frame, since both timers count down only there.
/// </summary>
public class Commands
{
    /// <summary>
    /// Numbers parse and print the same on every machine locale, so "1.5" is always one and a half.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Command name to its usage text and action; `Run` derives the required argument count from
    /// the usage text.
    /// </summary>
    readonly Dictionary<string, (string usage, Action<string[]> run)> _all;
    /// <summary>
    /// Keys pressed by `key`, each with the frames left before `AfterFrame` releases it.
    /// </summary>
    readonly List<(KeyCode key, int frames)> _held = new List<(KeyCode, int)>();
    /// <summary>
    /// Remote players added by `player`, by nick, so `Player` finds them before searching the
    /// room's player list.
    /// </summary>
    readonly Dictionary<string, PhotonPlayer> _players = new Dictionary<string, PhotonPlayer>();
    /// <summary>
    /// Game seconds left before `Ready`; set by `wait`, reduced by `AfterFrame`, and it may go
    /// below zero.
    /// </summary>
    float _wait;

    public Commands()
    {
        _all = new Dictionary<string, (string, Action<string[]>)>
        {
            // Words in angle brackets before the first double space are required, so `click` needs
            // three; `drop` begins with the double space and needs none.
            ["click"] = ("<object> <Component> <Method> [args...]  call a public method as a button does", Click),
            ["call"] = ("<Type> <Method> [args...]  call a public static method (AdManager ShowRewardedVideo)", Call),
            ["type"] = ("<object> <text>  set an InputField's text", TypeText),
            ["key"] = ("<KeyCode> [frames]  hold a key that many frames (default 1)", Key),
            ["axis"] = ("<name> <value>  set an input axis until changed", a => EngineHost.SetAxis(a[0], float.Parse(a[1], Inv))),
            ["pointer"] = ("<down|up|click|drag|enter|exit> <object> [x y]  a pointer event to the object's handlers", Pointer),
            ["wait"] = ("<seconds>  let that much game time run before the next command", a => _wait = float.Parse(a[0], Inv)),
            ["show"] = ("[object]  the active objects with their texts and values, by hierarchy", Show),
            ["room"] = ("<name> <maxPlayers> [key=value...]  a room made by another client: MenuUI.RoomProps(random) and GameStart, then these", Room),
            ["player"] = ("<nick>  a remote player joins your room", a => _players[a[0]] = PhotonServer.AddRemotePlayer(PhotonNetwork.room != null ? a[0] : throw new InvalidOperationException("not in a room"))),
            ["leave"] = ("<nick>  a remote player leaves", Leave),
            ["prop"] = ("<nick> key=value...  set a remote player's properties (typed as yours: Team=Delta)", a => PhotonServer.SetRemotePlayerProperties(Player(a[0]), Props(a.Skip(1), new Hashtable(), PhotonNetwork.player.CustomProperties))),
            ["drop"] = ("  the server drops the connection", a => PhotonServer.DropConnection()),
            ["rpcs"] = ("  the RPCs sent to other players", Rpcs),
            ["rpc"] = ("<object> <method> [args...]  another client's RPC to you: the [PunRPC] method on the object's view", a => Find(a[0]).GetComponent<PhotonView>().RPC(a[1], PhotonNetwork.player, a.Skip(2).Select(x => Value(x, null)).ToArray())),
            ["avatar"] = ("<nick> <prop>  a remote player's prop player (named after it), its stream naming that prop", Avatar),
            ["seed"] = ("<n>  seed UnityEngine.Random (the team shuffle, random props) for a repeatable run", a => UnityEngine.Random.InitState(int.Parse(a[0]))),
            ["help"] = ("  this list", Help),
            ["quit"] = ("  end the program", a => Quit = true),
        };
    }

    public bool Quit { get; private set; }

    /// <summary>
    /// True once the last `wait` has used up its game time.
    /// </summary>
    public bool Ready => _wait <= 0;

    /// <summary>
    /// Per-frame bookkeeping: a key held for 3 frames counts 3, 2, 1 and is released on the third
    /// call; a key held for 1 is released on the first call.
    /// </summary>
    public void AfterFrame(float deltaTime)
    {
        _wait -= deltaTime;
        // Walks backwards so `RemoveAt` doesn't shift an entry that hasn't been visited yet.
        for (int i = _held.Count - 1; i >= 0; i--)
        {
            var (key, frames) = _held[i];
            if (frames > 1)
            {
                _held[i] = (key, frames - 1);
                continue;
            }
            // Pressing the same key twice makes two entries, and the one that expires first
            // releases the key.
            EngineHost.SetKey(key, false);
            _held.RemoveAt(i);
        }
    }

    /// <summary>
    /// A blank line does nothing; unknown names, too few arguments, parse failures and exceptions
    /// from the action all end as one "error:" line.
    /// </summary>
    public void Run(string line)
    {
        var words = Split(line);
        if (words.Count == 0)
        {
            return;
        }
        try
        {
            if (!_all.TryGetValue(words[0], out var command))
            {
                throw new ArgumentException("unknown command " + words[0] + " (try help)");
            }
            var args = words.Skip(1).ToArray();
            // Counts the `<...>` words before the double space: "<down|up|click|drag|enter|exit>
            // <object> [x y]" needs 2, and "[object]" needs 0.
            int needed = command.usage.Split("  ")[0].Split(' ', StringSplitOptions.RemoveEmptyEntries).Count(w => w.StartsWith("<"));
            if (args.Length < needed)
            {
                throw new ArgumentException("usage: " + words[0] + " " + command.usage);
            }
            command.run(args);
        }
        catch (Exception e)
        {
            Console.WriteLine("error: " + e.Message);
        }
    }

    #region Commands

    void Help(string[] a)
    {
        foreach (var (name, command) in _all)
        {
            Console.WriteLine(name + " " + command.usage);
        }
        Console.WriteLine("An object is a name or a path end (HostRoom/RoomNameField), #n for the n-th match (RoomRow(Clone)#1); quotes keep spaces.");
        Console.WriteLine("Values: 12 int, 1.5 or 2f float, true/false bool, an enum by name, an object for a component, else text.");
    }

    /// <summary>
    /// The component is matched by its own type name or any base type's name, and the remaining
    /// words become the method's arguments.
    /// </summary>
    void Click(string[] a)
    {
        var target = FindComponent(Find(a[0]), a[1]);
        Invoke(target, target.GetType(), a[2], a.Skip(3).ToArray());
    }

    static void Call(string[] a)
    {
        // Searches every loaded assembly, and the first type whose short or full name matches
        // wins.
        var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(x => x.GetTypes()).FirstOrDefault(t => t.Name == a[0] || t.FullName == a[0]);
        Invoke(null, type ?? throw new ArgumentException("no type " + a[0]), a[1], a.Skip(2).ToArray());
    }

    /// <summary>
    /// Tries each public method with that name, static when there is no target and instance
    /// otherwise, and calls the first one whose argument count fits and whose words convert.
    /// Missing trailing optional parameters take their defaults: with Foo(int a, string b = "x")
    /// and the word "3", the call is Foo(3, "x").
    /// </summary>
    static void Invoke(object target, Type type, string name, string[] args)
    {
        // Replaced by the last conversion error, so a failure reports why the most recent
        // candidate was rejected.
        string problem = "no public method " + type.Name + "." + name + " takes " + args.Length + " argument(s)";
        foreach (var method in type.GetMethods(BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance)).Where(m => m.Name == name))
        {
            var parameters = method.GetParameters();
            // Skips a candidate that has more words than parameters, or fewer words than required
            // parameters.
            if (args.Length > parameters.Length || args.Length < parameters.Count(p => !p.IsOptional))
            {
                continue;
            }
            object[] values;
            try
            {
                values = parameters.Select((p, i) => i < args.Length ? Value(args[i], p.ParameterType) : p.DefaultValue).ToArray();
            }
            catch (Exception e)
            {
                problem = e.Message;
                continue;
            }
            try
            {
                // A non-void result is printed through `Format`.
                var result = method.Invoke(target, values);
                if (method.ReturnType != typeof(void))
                {
                    Console.WriteLine("-> " + Format(result));
                }
            }
            catch (TargetInvocationException e)
            {
                // As Unity logs an exception thrown by a button's handler.
                Debug.LogException(e.InnerException);
            }
            // The first method that gets called ends the search, even when it threw.
            return;
        }
        throw new ArgumentException(problem);
    }

    void TypeText(string[] a)
    {
        var field = Find(a[0]).GetComponent<InputField>();
        if (field == null)
        {
            throw new ArgumentException(a[0] + " has no InputField");
        }
        // The words are rejoined with single spaces, so runs of spaces survive only inside quotes.
        field.text = string.Join(" ", a.Skip(1));
    }

    void Key(string[] a)
    {
        // Key names are matched ignoring case; a frame count is optional and defaults to 1.
        var key = Enum.Parse<KeyCode>(a[0], true);
        EngineHost.SetKey(key, true);
        _held.Add((key, a.Length > 1 ? int.Parse(a[1]) : 1));
    }

    void Pointer(string[] a)
    {
        var target = Find(a[1]).transform;
        // As the event system gives them: the camera of a Screen Space - Camera canvas, and the pointer is the mouse.
        var camera = target.GetComponentInParent<Canvas>()?.worldCamera;
        var data = new PointerEventData { enterEventCamera = camera, pressEventCamera = camera };
        // A position needs both x and y; it also moves the host's mouse, and without it the event
        // keeps its default position.
        if (a.Length > 3)
        {
            data.position = new Vector2(float.Parse(a[2], Inv), float.Parse(a[3], Inv));
            EngineHost.MousePosition = data.position;
        }
        // Handlers are looked up on the object itself only, not on its children.
        switch (a[0])
        {
            case "down":
                target.GetComponents<IPointerDownHandler>().ToList().ForEach(h => h.OnPointerDown(data));
                break;
            case "up":
                target.GetComponents<IPointerUpHandler>().ToList().ForEach(h => h.OnPointerUp(data));
                break;
            // Down and up go to every matching handler, but the click itself is sent only to
            // EventTrigger components.
            case "click":
                target.GetComponents<IPointerDownHandler>().ToList().ForEach(h => h.OnPointerDown(data));
                target.GetComponents<IPointerUpHandler>().ToList().ForEach(h => h.OnPointerUp(data));
                target.GetComponents<EventTrigger>().ToList().ForEach(h => h.OnPointerClick(data));
                break;
            case "drag":
                target.GetComponents<IDragHandler>().ToList().ForEach(h => h.OnDrag(data));
                break;
            case "enter":
                target.GetComponents<IPointerEnterHandler>().ToList().ForEach(h => h.OnPointerEnter(data));
                break;
            case "exit":
                target.GetComponents<IPointerExitHandler>().ToList().ForEach(h => h.OnPointerExit(data));
                break;
            default:
                throw new ArgumentException("pointer " + a[0] + "? down, up, click, drag, enter or exit");
        }
    }

    /// <summary>
    /// Prints the connection and room summary, then the tree of every active root, or of one object
    /// that `Find` may also return when it is inactive.
    /// </summary>
    void Show(string[] a)
    {
        var room = PhotonNetwork.room;
        Console.WriteLine("photon: " + (PhotonNetwork.connected ? "connected" : "not connected") + ", region " + PhotonServer.Region
            + (room != null ? ", room " + room.Name + " with " + PhotonNetwork.playerList.Length + "/" + room.MaxPlayers + " players " + Format(room.CustomProperties) : ", no room"));
        var roots = a.Length > 0 ? new[] { Find(a[0]) } : EngineHost.Roots.Where(r => r.activeSelf).ToArray();
        foreach (var root in roots)
        {
            Tree(root.transform, 0).ForEach(Console.WriteLine);
        }
    }

    void Room(string[] a)
    {
        var props = new Hashtable();
        // The room properties start as the menu would build them for a random room, but only when
        // a menu and a game config exist.
        var menu = UnityEngine.Object.FindObjectOfType<MenuUI>();
        if (menu != null && PropHunt.Globals.gameConfig != null)
        {
            props.Merge(menu.RoomProps(RoomCreateMode.random));
        }
        // Stamps the start with the current Photon time, stored as a float.
        props["GameStart"] = (float)PhotonNetwork.time;
        // User pairs are applied last, so they override the defaults and keep their types:
        // GameStart=5 becomes the float 5.
        Props(a.Skip(2), props);
        PhotonServer.AddRoom(a[0], props, int.Parse(a[1]));
        Console.WriteLine("room " + a[0] + " " + Format(props));
    }

    void Leave(string[] a)
    {
        // The nick is resolved first, so an unknown nick throws before anything changes.
        PhotonServer.RemoveRemotePlayer(Player(a[0]));
        _players.Remove(a[0]);
    }

    // As PUN instantiates another player's object: the copy's view has that player's ID from its Awake.
    void Avatar(string[] a)
    {
        var copy = Scenes.RemotePropPlayer(Player(a[0]));
        // Naming the copy after the nick lets `Find`, and so `rpc` and `click`, reach it.
        copy.name = a[0];
        PhotonServer.Serialize(copy.photonView, a[1]);
    }

    void Rpcs(string[] a)
    {
        int i = 0;
        if (PhotonServer.SentRpcs.Count == 0)
        {
            Console.WriteLine("no RPCs sent to others");
        }
        foreach (var rpc in PhotonServer.SentRpcs)
        {
            // Entries are numbered from 0; the target shows as the RPC's target when one is set,
            // else as the receiving player's nick.
            Console.WriteLine(i++ + ": view " + rpc.ViewID + " " + rpc.Method + " to " + (rpc.Target?.ToString() ?? rpc.Player?.NickName)
                + " (" + string.Join(", ", (rpc.Args ?? new object[0]).Select(Format)) + ")");
        }
    }

    #endregion

    #region Helpers

    // An object by name or by the end of its path, shown ones first, inactive ones too; "#n" picks the n-th (from 0).
    public static GameObject Find(string path)
    {
        // "RoomRow(Clone)#1" gives path "RoomRow(Clone)" and n = 1; a leading '#' or a non-number
        // after it stays part of the name.
        int n = 0, hash = path.LastIndexOf('#');
        if (hash > 0 && int.TryParse(path.Substring(hash + 1), out n))
        {
            path = path.Substring(0, hash);
        }
        // Segments are checked from the last upward through the parents, so
        // "HostRoom/RoomNameField" matches at any depth.
        var names = path.Split('/');
        var found = EngineHost.Roots.ToList().SelectMany(r => Walk(r.transform, true)).Where(x =>
        {
            var t = x.Item1.transform;
            for (int i = names.Length - 1; i >= 0; i--, t = t.parent)
            {
                if (t == null || t.name != names[i])
                {
                    return false;
                }
            }
            return true;
        });
        // False sorts first, and OrderBy is stable, so objects active in the hierarchy come first
        // and each group keeps hierarchy order.
        return found.OrderBy(x => !x.Item2).Select(x => x.Item1).ElementAtOrDefault(n) ?? throw new ArgumentException("no object " + path + (n > 0 ? "#" + n : ""));
    }

    /// <summary>
    /// Pre-order depth-first walk; the flag is true only when this object and every ancestor above
    /// it in the walk are activeSelf.
    /// </summary>
    static IEnumerable<(GameObject, bool)> Walk(Transform t, bool parentActive)
    {
        bool active = parentActive && t.gameObject.activeSelf;
        yield return (t.gameObject, active);
        for (int i = 0; i < t.childCount; i++)
        {
            foreach (var child in Walk(t.GetChild(i), active))
            {
                yield return child;
            }
        }
    }

    /// <summary>
    /// "Selectable" matches a Button because the base types are checked too; the first component in
    /// order that matches is returned.
    /// </summary>
    static Component FindComponent(GameObject g, string typeName)
    {
        foreach (var c in g.transform.GetComponents<Component>())
        {
            for (var type = c.GetType(); type != null; type = type.BaseType)
            {
                if (type.Name == typeName)
                {
                    return c;
                }
            }
        }
        throw new ArgumentException(g.name + " has no " + typeName);
    }

    // An object is printed when it holds a value, leads to one, or is a root or a top-level window.
    static List<string> Tree(Transform t, int depth)
    {
        // Children are built first, because whether a parent prints depends on whether any
        // descendant printed.
        var lines = new List<string>();
        for (int i = 0; i < t.childCount; i++)
        {
            var child = t.GetChild(i);
            // An inactive child is skipped along with its whole subtree.
            if (child.gameObject.activeSelf)
            {
                lines.AddRange(Tree(child, depth + 1));
            }
        }
        var value = Shown(t.gameObject);
        // Depth 0 and 1 always print, so roots and their direct children show even when they hold
        // no value.
        if (value != null || lines.Count > 0 || depth <= 1)
        {
            // Inserting at the front puts the parent above its children, indented two spaces per
            // level.
            lines.Insert(0, new string(' ', 2 * depth) + t.name + value);
        }
        return lines;
    }

    /// <summary>
    /// Returns the text for the first kind found, in this order; an object matching none returns
    /// null.
    /// </summary>
    static string Shown(GameObject g)
    {
        var text = g.GetComponent<Text>();
        if (text != null)
        {
            // A coloured text (a ready player's row) shows its colour.
            var c = text.color;
            // With channels up to 1 only white sums to 3, so white is left out: (1, 0.5, 1) sums
            // to 2.5 and prints " rgb(1 0.5 1)". Alpha is ignored.
            return ": \"" + text.text + "\"" + (c.r + c.g + c.b < 3f ? string.Format(Inv, " rgb({0} {1} {2})", c.r, c.g, c.b) : "");
        }
        var field = g.GetComponent<InputField>();
        if (field != null)
        {
            return ": [" + field.text + "]";
        }
        var slider = g.GetComponent<Slider>();
        if (slider != null)
        {
            return ": " + Format(slider.value);
        }
        var toggle = g.GetComponent<Toggle>();
        if (toggle != null)
        {
            return toggle.isOn ? ": on" : ": off";
        }
        var dropdown = g.GetComponent<Dropdown>();
        if (dropdown != null)
        {
            return ": option " + dropdown.value;
        }
        // An icon shows its sprite; a body, a camera or a leaning button where it is and how it is turned; a sound source the clip it plays.
        var image = g.GetComponent<Image>();
        if (image != null && image.sprite != null)
        {
            return ": [" + image.sprite.name + "]";
        }
        if (g.GetComponent<Rigidbody>() != null || g.GetComponent<Camera>() != null || g.GetComponent<LeanButton>() != null)
        {
            return ": at " + g.transform.position + " turned " + g.transform.eulerAngles;
        }
        var audio = g.GetComponent<AudioSource>();
        return audio != null && audio.isPlaying ? ": playing " + audio.clip.name : null;
    }

    PhotonPlayer Player(string nick)
    {
        // Nicks added by `player` win; otherwise the first room player with that nickname is used.
        return _players.TryGetValue(nick, out var player) ? player
            : PhotonNetwork.playerList.FirstOrDefault(p => p.NickName == nick) ?? throw new ArgumentException("no player " + nick);
    }

    // key=value pairs into props; a value keeps the type of the one it replaces, or of the same key in like (an enum by name).
    static Hashtable Props(IEnumerable<string> pairs, Hashtable props, Hashtable like = null)
    {
        foreach (var pair in pairs)
        {
            int eq = pair.IndexOf('=');
            // Rejects a pair with no '=' or with an empty key; an empty value is kept.
            if (eq <= 0)
            {
                throw new ArgumentException("key=value? " + pair);
            }
            var key = pair.Substring(0, eq);
            var text = pair.Substring(eq + 1);
            // The table's own value is preferred to the one in `like`.
            var old = props[key] ?? like?[key];
            props[key] = old != null ? Value(text, old.GetType()) : Value(text, null);
        }
        return props;
    }

    // Text as a value of the type asked, or guessed from its form when none is.
    static object Value(string text, System.Type type)
    {
        // Guessing order is bool, then int, then float with an optional trailing f, else text:
        // "12" gives 12, "2f" gives 2f, "1.5" gives 1.5f, and "Delta" stays text.
        if (type == null)
        {
            if (bool.TryParse(text, out var b))
            {
                return b;
            }
            if (int.TryParse(text, NumberStyles.Integer, Inv, out var n))
            {
                return n;
            }
            var number = text.EndsWith("f") ? text.Substring(0, text.Length - 1) : text;
            return float.TryParse(number, NumberStyles.Float, Inv, out var f) ? f : text;
        }
        if (type == typeof(string))
        {
            return text;
        }
        if (type.IsEnum)
        {
            // Enum names are matched ignoring case.
            return Enum.Parse(type, text, true);
        }
        if (type == typeof(GameObject))
        {
            return Find(text);
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            // Looks up the object by the same rules as `Find`, then takes its component of exactly
            // the asked type.
            return Find(text).GetComponent(type) ?? throw new ArgumentException(text + " has no " + type.Name);
        }
        if (type == typeof(float))
        {
            // Trims every trailing f, so "2f" and "2ff" both give 2.
            text = text.TrimEnd('f');
        }
        // Other types go through invariant conversion, so a double parameter accepts "0.25".
        return Convert.ChangeType(text, type, Inv);
    }

    static string Format(object o)
    {
        // Order matters: a string is enumerable, and a Hashtable is both a dictionary and
        // enumerable, so the specific cases come first.
        switch (o)
        {
            case null:
                return "null";
            case string s:
                return s;
            case PhotonPlayer p:
                return p.NickName;
            case IDictionary d:
                return "{" + string.Join(", ", d.Keys.Cast<object>().Select(k => Format(k) + "=" + Format(d[k]))) + "}";
            case IEnumerable e:
                return "[" + string.Join(", ", e.Cast<object>().Select(Format)) + "]";
            default:
                return Convert.ToString(o, Inv);
        }
    }

    // Words split at spaces; double quotes keep spaces and make an empty word.
    static List<string> Split(string line)
    {
        var words = new List<string>();
        var word = new StringBuilder();
        // `any` records that a word has begun, so a pair of quotes with nothing between them still
        // adds an empty word.
        bool quoted = false, any = false;
        foreach (var c in line)
        {
            if (c == '"')
            {
                // Quotes are dropped and only switch the mode, so ab"c d"e gives one word, "abc
                // de"; an unclosed quote runs to the end of the line.
                quoted = !quoted;
                any = true;
            }
            else if (char.IsWhiteSpace(c) && !quoted)
            {
                if (any)
                {
                    words.Add(word.ToString());
                }
                word.Clear();
                any = false;
            }
            else
            {
                word.Append(c);
                any = true;
            }
        }
        if (any)
        {
            words.Add(word.ToString());
        }
        return words;
    }

    #endregion
}
