// Stand-in for the game's own server: a console program on 127.0.0.1 answering the client's (Net_ST's) requests.
// Accounts, their values and coupon use live in memory; public values, coupons and the cross-promotion list come
// from settings.json beside the program. Each request and reply is printed to standard output.
// Wire: one request per line "TYPE\tfield...", one reply per line "TYPE\tOK|ERROR\ttoken..." (TYPE: MSG_TYPE
// names), fields escaped as \\ \t \n \r. Usage: GameServer [port]   (default: "port" in settings.json).
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json")),
    new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).RootElement;
int port = args.Length > 0 ? int.Parse(args[0]) : settings.GetProperty("port").GetInt32();
var server = new Server(settings);
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"GameServer listening on 127.0.0.1:{port}");
for (int n = 1; ; n++)
{
    var client = listener.AcceptTcpClient();
    int id = n;
    new Thread(() => server.Serve(client, id)) { IsBackground = true }.Start();
}

class Account
{
    public string Uid, SocialType = "", SocialId = "", Os = "";
    public DateTime Joined = DateTime.Now, LastLogin = DateTime.Now;
    public readonly Dictionary<string, string> Values = new();
    public readonly HashSet<string> UsedCoupons = new();
    public readonly Dictionary<string, string> UsedKinds = new();   // coupon kind -> name of the coupon used
    public readonly List<string> Mail = new();                      // rewards waiting in the mailbox
}

class Server(JsonElement settings)
{
    readonly Dictionary<string, Account> accounts = new();

    public void Serve(TcpClient client, int id)
    {
        using (client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.UTF8);
            var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            Account me = null;
            Console.WriteLine($"[{id}] connected");
            try
            {
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    Console.WriteLine($"[{id}] <- {line}");
                    string reply;
                    lock (accounts) reply = Handle(line.Split('\t').Select(Unescape).ToArray(), ref me);
                    Console.WriteLine($"[{id}] -> {reply}");
                    writer.WriteLine(reply);
                }
            }
            catch (IOException) { }
            Console.WriteLine($"[{id}] closed");
        }
    }

    string Handle(string[] f, ref Account me)
    {
        string Arg(int i) => i < f.Length ? f[i] : "";
        Account acc;
        switch (f[0])
        {
            case "PUBLIC_VALUE":
                return settings.GetProperty("public").TryGetProperty(Arg(1), out var v)
                    ? Ok(f[0], Arg(1), v.ValueKind == JsonValueKind.String ? v.GetString() : JsonSerializer.Serialize(v))
                    : Error("SERVER_MSG_REQ_INVALID_VAL");
            case "OFFERWALL_VER":
                return Ok(f[0], "ver", settings.GetProperty("offerwall").GetProperty("ver").GetString());
            case "OFFERWALL_LIST":
                var list = settings.GetProperty("offerwall").GetProperty("list").EnumerateArray().ToList();
                return Ok(f[0], new[] { Arg(1), list.Count.ToString() }.Concat(list.SelectMany(e =>
                    new[] { "package", "app_id", "trans", "icon", "extra" }.Select(k => k == "icon" ? Icon(e.GetProperty(k).GetString())
                        : e.GetProperty(k).GetString()))).ToArray());
            case "JOIN":
                acc = new Account { Uid = "G" + Guid.NewGuid().ToString("N")[..12].ToUpperInvariant(), Os = Arg(1) };
                accounts[acc.Uid] = acc;
                return Ok(f[0], acc.Uid);
            case "LOGIN":
                if (!accounts.TryGetValue(Arg(1), out acc)) return Error("SERVER_MSG_NOT_FOUND_ID");
                me = acc;
                me.LastLogin = DateTime.Now;
                return Ok(f[0], Profile(me));
            case "LOGIN_SOCIAL":
                acc = Social(Arg(1), Arg(2));
                if (acc == null) return Error("SERVER_MSG_NOT_FOUND_ID");
                me = acc;
                me.Os = Arg(4);
                me.LastLogin = DateTime.Now;
                return Ok(f[0], Profile(me));
            case "LOGOUT":
                me = null;
                return Ok(f[0], "ok");
            case "LOG_ADD":
                return Ok(f[0], "ok");
            case "MAIL_ADMIN":
                return Ok(f[0], settings.GetProperty("admin_mail").GetString() != "" ? "ok" : "none");
        }
        if (me == null) return Error("SERVER_MSG_LOGIN_FIRST");
        switch (f[0])
        {
            case "SOCIAL_LINK":
                acc = Social(Arg(1), Arg(2));
                if (acc != null && acc != me) return Error("SERVER_MSG_ALREADY_USE_VAL");
                me.SocialType = Arg(1);
                me.SocialId = Arg(2);
                return Ok(f[0], "ok");
            case "VALUE_GET":
                return Ok(f[0], me.Values.GetValueOrDefault(Arg(1), ""));
            case "VALUE_SET":
                me.Values[Arg(1)] = Arg(2);
                return Ok(f[0], Arg(2));
            case "VALUE_ADD":
                int.TryParse(me.Values.GetValueOrDefault(Arg(1), "0").Split(':')[0], out int n);
                me.Values[Arg(1)] = (n + int.Parse(Arg(2))).ToString();
                return Ok(f[0], me.Values[Arg(1)]);
            case "ARRAY_VALUE_SET":
                for (int i = 1; i + 1 < f.Length; i += 2) me.Values[f[i]] = f[i + 1];
                return Ok(f[0], "ok");
            case "ARRAY_VALUE_GET":
                return Ok(f[0], me.Values.SelectMany(kv => new[] { kv.Key, kv.Value }).ToArray());
            case "INVEN_MONEY":
                return Ok(f[0], me.Values.GetValueOrDefault("gem", "0"));
            case "COUPON":
                return Ok(f[0], Coupon(me, Arg(1)));
            case "KILL_ME":
                accounts.Remove(me.Uid);        // its social link goes with it
                me = null;
                return Ok(f[0], "ok");
        }
        return Error("SERVER_MSG_TYPE_NOT_FOUND");
    }

    Account Social(string type, string id) =>
        id == "" ? null : accounts.Values.FirstOrDefault(a => a.SocialType == type && a.SocialId == id);

    // Read by position: the client skips 4 tokens to the nick and 6 more to the new-mail count.
    static string[] Profile(Account a) =>
    [
        a.Uid, a.SocialType, a.SocialId, a.Os, a.Values.GetValueOrDefault("nick", ""),
        a.Values.GetValueOrDefault("gem", "0"), a.Values.GetValueOrDefault("heart", "0"),
        a.Values.GetValueOrDefault("item_shuffle", "0"), a.Values.GetValueOrDefault("item_hammer", "0"),
        a.Joined.ToString("yyyy-MM-dd-HH-mm"), a.LastLogin.ToString("yyyy-MM-dd-HH-mm"), a.Mail.Count.ToString(),
    ];

    // The answers ScriptPopupCoupon knows: fake, dateover, used, already_pre <name>, already_etc, success.
    string[] Coupon(Account me, string code)
    {
        if (!settings.GetProperty("coupons").TryGetProperty(code, out var c)) return ["fake"];
        if (c.TryGetProperty("expires", out var e) && DateTime.Parse(e.GetString()) < DateTime.Today) return ["dateover"];
        if (me.UsedCoupons.Contains(code)) return ["used"];
        string kind = c.GetProperty("kind").GetString(), name = c.TryGetProperty("name", out var nm) ? nm.GetString() : kind;
        if (me.UsedKinds.TryGetValue(kind, out var used)) return kind == "pre" ? ["already_pre", used] : ["already_etc"];
        me.UsedCoupons.Add(code);
        me.UsedKinds[kind] = name;
        me.Mail.Add(c.GetProperty("reward").GetString());
        return ["success"];
    }

    static string Ok(string type, params string[] tokens) => string.Join("\t", new[] { type, "OK" }.Concat(tokens.Select(Escape)));
    static string Error(string type) => type + "\tERROR";

    // An icon path in settings.json is a file beside the program (offerwall/); the client reads it by its full path.
    static string Icon(string path) => Path.Combine(AppContext.BaseDirectory, path);

    static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

    static string Unescape(string s)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c == '\\' && i + 1 < s.Length) { c = s[++i]; c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c; }
            sb.Append(c);
        }
        return sb.ToString();
    }
}
