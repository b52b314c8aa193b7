// SmartTaskServer: a stand-in for the SmartTask app's web service (the .asmx service behind App.DefaultUrl), which
// can't be had. It is a small working replacement: ASP.NET Core on Kestrel, bound with --urls
// (e.g. `dotnet run --project stubs/SmartTaskServer -- --urls http://127.0.0.1:5123`), that keeps users, teams,
// folders, tasks, comments, attachments (files in memory) and history in memory, loaded from seed.json
// (or --seed=<path>), and computes every answer from that state.
//
// Wire format (shared with Common.Core's WebServiceHelper, LoginHelper, FileUploaderPCL, FileDownloader, ...):
// - Service URL: any path ending in /webservice.asmx, e.g. http://127.0.0.1:5123/ws/webservice.asmx.
// - Call: POST {url}/{METHOD} (e.g. SMARTTASKS.GETTASKS), body Content-Type application/json: one JSON object with the
//   parameters, names matched case-insensitively (MEMBERS, FOLDERID, TYPE, Status, id, ndor, fileName, ...). An empty
//   body is {}. Dates: ISO 8601 with or without offset (an offset is converted to local time), or /Date(ms)/.
// - Session: header X-Session: <token> from LOGIN/LOGINBYTOKEN/LOGINOAUTH. Every method except PING, LOGIN,
//   LOGINBYTOKEN, LOGINOAUTH, SENDTEMPPASSWORD and RECOVERPASSWORD needs it; without a valid one the reply is 401.
// - Reply: 200 with a JSON value: model objects with UPPER-CASE names (the C# property names of SmartTask.Model /
//   Common.Core.Model upper-cased: ID, NAME, PERFORMERID, DATEPLAN, ...), the literal true/false for the methods the
//   client feeds to Convert.ToBoolean, a JSON string for DESKTOP.TASK.ADD (the new id) and UPLOAD (the temporary name).
//   Dates go out as local time yyyy-MM-ddTHH:mm:ss, "unset" as 0001-01-01T00:00:00; lists are never null.
//   Errors: non-200 (401 login/session, 404 unknown method/object, 400 bad parameters) with a plain-text message.
// - Methods: PING {} -> true; LOGIN {LOGIN, PASSWORD} / LOGINBYTOKEN {TOKEN} / LOGINOAUTH {PROVIDER 3|4, TOKEN
//   "<provider>:<email>"} -> {SESSION, USERID, USERNAME}; a pending one-time password is accepted once by LOGIN;
//   SENDTEMPPASSWORD {LOGIN, TYPE "SMS"|"EMAIL"} and RECOVERPASSWORD {LOGIN} -> true/false ("sent" as one line on the
//   console and in Program.Outbox); LOGOUT {} -> true; CHANGEPASSWORD {OLDPASSWORD, NEWPASSWORD} -> {SUCCESS, MESSAGE};
//   GETCONTACTS {USERIDS:[..]} or {LOGINS:[..]} -> [{USERID, LOGIN, NAME, PHOTONAME, EMAIL, PHONE}]; UPLOADLOG {TEXT}
//   -> true; GETUSERS {LIKESTR} -> [{USERID, LOGIN, NAME, EMAIL, PHONE}];
//   SMARTTASKS.GETTEAMMEMBERS {} -> [TeamMember] (the head first with ISHEAD true, or [] without subordinates);
//   SMARTTASKS.GETFOLDERS {MEMBERS:[{USERID}], TYPE} -> [Folder] (COUNT = number of tasks GETTASKS would list);
//   SMARTTASKS.GETTASKS {MEMBERS, FOLDERID, TYPE} -> [TaskItem] (TYPE 0: the members perform, 1: they issued);
//   SMARTTASKS.GETTASKSCOUNT {MEMBERS, FOLDERID} -> [TeamMember] (COUNT = open tasks the member performs there);
//   SMARTTASKS.GETTASKPARTICIPANTS {} -> [Member]; DESKTOP.TASK.GETINFO {ID} -> TaskDetails;
//   DESKTOP.TASK.COMPLETE {ID, Status "+"|"-"|"", Text} -> true/false (performer or initiator only);
//   DESKTOP.TASK.ADD {USERID, NAME, DATE, TEXT, NEEDAPPROV, NEEDCOMM, PRIORITY, DATEREMIND, INITIATOR, [PARTICIPANTS]}
//   -> "<new id>"; DESKTOP.UPDATETASK {ID, ...same} -> true/false (initiator or author only); DESKTOP.DELETETASK {ID}
//   -> true/false (initiator only); DESKTOP.TASK.ADDCOMMENT {id, text} -> true/false;
//   DESKTOP.TASK.GETATTACHMENT {id, ndor} -> {"ID": long, "FILENAME": server name, "PDF": a .pdf copy exists};
//   DESKTOP.TASK.ADDATTACHMENT {id, fileName, tempName} -> true/false; DESKTOP.TASK.DELETEATTACH {id, ndor} and
//   DELETEATTACHMENTBYID {id} -> true/false (who added it or the initiator only).
// - Files: POST {url}/UPLOAD?fileName=<escaped> with the raw bytes -> "<temporary name>" (session needed);
//   GET {url}/FILE?name=<escaped> (attachments, uploads) and GET {url}/CONTENT?name=<escaped> (photos) -> the bytes,
//   404 if missing (no session needed: the client may hand these URLs to a viewer).
// Task status: "+" done, "-" cancelled, anything else open. User ids are upper-case. Seed dates may be relative so the
// tasks stay due/overdue whenever it runs: "+2d" = today 18:00 plus 2 days, "-3h" = now minus 3 hours.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace SmartTaskServer
{
    public class Program
    {
        /// <summary>Every "sent" SMS / e-mail (temporary passwords, recovery messages), one line each, oldest first.</summary>
        public static readonly List<string> Outbox = new List<string>();

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>Builds the server (not started). seedPath overrides --seed and the seed.json beside the assembly.</summary>
        public static WebApplication Build(string[] args, string seedPath = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            var store = new Store(seedPath ?? builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            var app = builder.Build();
            app.Map("/{**path}", (Func<HttpContext, Task>)store.Handle);
            return app;
        }

        /// <summary>The full service URL of a started server, e.g. http://127.0.0.1:5123/ws/webservice.asmx.</summary>
        public static string ServiceUrl(WebApplication app)
        {
            return app.Urls.First().TrimEnd('/') + "/ws/webservice.asmx";
        }

        internal static void Send(string line)
        {
            lock (Outbox) Outbox.Add(line);
            Console.WriteLine(line);
        }
    }

    // Stored state
    class User { public string Id, Login, Password, Name, Email, Phone, Token, Photo, Head, OneTimePassword; }
    class FolderDef { public string Code, Name, Filter; }
    class Att { public long Id; public int Ndor; public string FileName, TempName, UserId; public DateTime DateAdd; public bool IsSign; }
    class TaskRec
    {
        public int Id, Priority;
        public string Name, Descript, PerformerId, DeclarerId, AddedById, Status = "", Arso = "", KeyValue = "", KidCopy = "";
        public DateTime DatePlan, DateFact, DateRemind, DateAdd;
        public List<Participant> Participants = new List<Participant>();
        public List<Note> Comments = new List<Note>(), History = new List<Note>();
        public List<Att> Attachments = new List<Att>();
    }

    // Reply shapes: property names = the client model's names (upper-cased on the wire)
    record Participant(string UserId, string UserFio);
    record Note(string UserId, string UserName, DateTime Date, string Message); // Comment and HistoryItem
    record FolderOut(string Code, string Name, int Count);
    record MemberOut(string UserId);
    record TeamMemberOut(string UserId, bool IsHead, int Count);
    record AttachmentOut(long Id, int Ndor, string FileName, string TempName, string User, DateTime DateAdd, bool IsMy, string FileExt, bool IsSign);
    record ContactOut(string UserId, string Login, string Name, string PhotoName, string Email, string Phone);
    record UserOut(string UserId, string Login, string Name, string Email, string Phone);
    record LoginOut(string Session, string UserId, string UserName);
    record ChangePasswordOut(bool Success, string Message);
    record AttachmentFileOut(long Id, string FileName, bool Pdf);
    class TaskItemOut
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Performer { get; set; }
        public string PerformerId { get; set; }
        public string Declarer { get; set; }
        public string DeclarerId { get; set; }
        public string Status { get; set; }
        public DateTime DatePlan { get; set; }
        public DateTime DateFact { get; set; }
        public int Priority { get; set; }
        public int HasOrig { get; set; }
        public string Arso { get; set; }
        public string KeyValue { get; set; }
        public string KidCopy { get; set; }
    }
    class TaskDetailsOut : TaskItemOut
    {
        public string AddedFio { get; set; }
        public DateTime DateAdd { get; set; }
        public string Descript { get; set; }
        public DateTime DateRemind { get; set; }
        public List<Participant> Participants { get; set; }
        public List<Note> Comments { get; set; }
        public List<Note> History { get; set; }
        public List<AttachmentOut> Attachments { get; set; }
    }

    class Fail : Exception
    {
        public readonly int Code;
        public Fail(int code, string message) : base(message) { Code = code; }
    }

    class UpperCase : JsonNamingPolicy
    {
        public override string ConvertName(string name) { return name.ToUpperInvariant(); }
    }

    class LocalDate : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type t, JsonSerializerOptions o) { return P.ParseDate(reader.GetString()); }
        public override void Write(Utf8JsonWriter w, DateTime v, JsonSerializerOptions o) { w.WriteStringValue(v.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)); }
    }

    /// <summary>Parameters of one call: names matched without regard to case.</summary>
    class P
    {
        readonly Dictionary<string, JsonElement> d = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);

        public P(JsonElement e)
        {
            if (e.ValueKind == JsonValueKind.Object)
                foreach (var x in e.EnumerateObject()) d[x.Name] = x.Value;
        }

        public bool Has(string k) { return d.TryGetValue(k, out var v) && v.ValueKind != JsonValueKind.Null; }

        public string Str(string k)
        {
            if (!d.TryGetValue(k, out var v)) return null;
            return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? null : v.GetRawText();
        }

        public long Num(string k)
        {
            var s = Str(k);
            if (string.IsNullOrEmpty(s)) return 0;
            if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)) return n;
            throw new Fail(400, "Parameter " + k + " is not a number");
        }

        public DateTime Date(string k)
        {
            try { return ParseDate(Str(k)); }
            catch (FormatException) { throw new Fail(400, "Parameter " + k + " is not a date"); }
        }

        public List<P> List(string k)
        {
            return d.TryGetValue(k, out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().Select(x => new P(x) { Self = x }).ToList() : new List<P>();
        }

        public JsonElement Self;

        /// <summary>ISO 8601 (an offset is turned into local time), /Date(ms[+hhmm])/, or the seed's relative "+2d" / "-3h".</summary>
        public static DateTime ParseDate(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return DateTime.MinValue;
            var m = Regex.Match(s, @"^/Date\((-?\d+)([+-]\d{4})?\)/$");
            if (m.Success) return DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(m.Groups[1].Value)).LocalDateTime;
            m = Regex.Match(s, @"^([+-]\d+)([dh])$");
            if (m.Success)
            {
                int n = int.Parse(m.Groups[1].Value);
                return m.Groups[2].Value == "d" ? DateTime.Today.AddHours(18).AddDays(n) : Store.Now().AddHours(n);
            }
            return DateTime.SpecifyKind(DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.None), DateTimeKind.Unspecified);
        }
    }

    class Store
    {
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNamingPolicy = new UpperCase(), Converters = { new LocalDate() },
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly HashSet<string> Open = new HashSet<string> { "PING", "LOGIN", "LOGINBYTOKEN", "LOGINOAUTH", "SENDTEMPPASSWORD", "RECOVERPASSWORD" };
        const string Asmx = "/webservice.asmx/";

        readonly List<User> users = new List<User>();
        readonly List<FolderDef> folders = new List<FolderDef>();
        readonly List<TaskRec> tasks = new List<TaskRec>();
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        readonly List<string> logs = new List<string>();
        readonly Random random = new Random();
        long lastAttId;

        public static DateTime Now()
        {
            var n = DateTime.Now;
            return new DateTime(n.Year, n.Month, n.Day, n.Hour, n.Minute, n.Second);
        }

        public Store(string seedPath)
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(seedPath));
            var seed = new P(doc.RootElement);
            foreach (var u in seed.List("users"))
                users.Add(new User { Id = u.Str("id").ToUpperInvariant(), Login = u.Str("login"), Password = u.Str("password"), Name = u.Str("name"),
                    Email = u.Str("email") ?? "", Phone = u.Str("phone") ?? "", Token = u.Str("token"), Photo = u.Str("photo") ?? "", Head = u.Str("head")?.ToUpperInvariant() });
            foreach (var f in seed.List("folders"))
                folders.Add(new FolderDef { Code = f.Str("code") ?? "", Name = f.Str("name") ?? "", Filter = f.Str("filter") ?? "all" });
            if (doc.RootElement.TryGetProperty("files", out var seedFiles))
                foreach (var f in seedFiles.EnumerateObject())
                {
                    var s = f.Value.GetString();
                    files[f.Name] = s.StartsWith("base64:") ? Convert.FromBase64String(s.Substring(7)) : Encoding.UTF8.GetBytes(s);
                }
            foreach (var s in seed.List("tasks"))
            {
                var t = new TaskRec { Id = (int)s.Num("id"), Name = s.Str("name"), Descript = s.Str("text") ?? "", PerformerId = Id(s.Str("performer")),
                    DeclarerId = Id(s.Str("initiator")), Status = s.Str("status") ?? "", DatePlan = s.Date("plan"), DateFact = s.Date("fact"),
                    DateRemind = s.Date("remind"), DateAdd = s.Date("added"), Priority = (int)s.Num("priority"),
                    Arso = s.Str("arso") ?? "", KeyValue = s.Str("keyValue") ?? "", KidCopy = s.Str("kidCopy") ?? "" };
                t.AddedById = t.DeclarerId;
                t.Participants = s.List("participants").Select(p => new Participant(Id(p.Self.GetString()), UserName(p.Self.GetString()))).ToList();
                t.History.Add(new Note(t.AddedById, UserName(t.AddedById), t.DateAdd, "Task created"));
                foreach (var c in s.List("comments"))
                    t.Comments.Add(new Note(Id(c.Str("user")), UserName(c.Str("user")), c.Date("date"), c.Str("text")));
                foreach (var a in s.List("attachments"))
                    AddAtt(t, a.Str("file"), a.Str("temp"), Id(a.Str("user")), a.Date("date"), a.Str("sign") == "true");
                if (t.Status == "+" || t.Status == "-")
                    t.History.Add(new Note(t.PerformerId, UserName(t.PerformerId), t.DateFact, StatusText(t.Status)));
                tasks.Add(t);
            }
        }

        static string Id(string id) { return id?.ToUpperInvariant(); }
        static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
        User FindUser(string id) { return users.FirstOrDefault(u => Same(u.Id, id)); }
        string UserName(string id) { return FindUser(id)?.Name ?? ""; }
        static bool IsOpen(TaskRec t) { return t.Status != "+" && t.Status != "-"; }
        static string StatusText(string s) { return s == "+" ? "Task done" : s == "-" ? "Task cancelled" : "Task returned to work"; }
        TaskRec FindTask(long id) { return tasks.FirstOrDefault(t => t.Id == id); }

        Att AddAtt(TaskRec t, string fileName, string tempName, string userId, DateTime date, bool sign)
        {
            var a = new Att { Id = ++lastAttId, Ndor = t.Attachments.Count == 0 ? 1 : t.Attachments.Max(x => x.Ndor) + 1, FileName = fileName,
                TempName = tempName, UserId = userId, DateAdd = date, IsSign = sign };
            t.Attachments.Add(a);
            return a;
        }

        void Log(TaskRec t, User me, string message) { t.History.Add(new Note(me.Id, me.Name, Now(), message)); }

        public async Task Handle(HttpContext ctx)
        {
            var path = ctx.Request.Path.Value ?? "";
            int i = path.IndexOf(Asmx, StringComparison.OrdinalIgnoreCase);
            string method = i < 0 ? "" : path.Substring(i + Asmx.Length).ToUpperInvariant();
            var body = new MemoryStream();
            await ctx.Request.Body.CopyToAsync(body);
            int code = 200;
            string reply, type = "application/json; charset=utf-8";
            try
            {
                if (i < 0) throw new Fail(404, "Not a web service path");
                object result;
                lock (this)
                {
                    if (HttpMethods.IsGet(ctx.Request.Method) && (method == "FILE" || method == "CONTENT"))
                    {
                        if (!files.TryGetValue(ctx.Request.Query["name"].ToString(), out var bytes)) throw new Fail(404, "No such file");
                        result = bytes;
                    }
                    else
                    {
                        if (!HttpMethods.IsPost(ctx.Request.Method)) throw new Fail(405, "Use POST");
                        User me = null;
                        if (!Open.Contains(method))
                        {
                            sessions.TryGetValue(ctx.Request.Headers["X-Session"].ToString(), out var uid);
                            me = FindUser(uid) ?? throw new Fail(401, "No valid session: sign in first");
                        }
                        if (method == "UPLOAD")
                            result = Upload(ctx.Request.Query["fileName"].ToString(), body.ToArray());
                        else
                        {
                            var text = Encoding.UTF8.GetString(body.ToArray());
                            JsonElement root;
                            try { root = string.IsNullOrWhiteSpace(text) ? default : JsonDocument.Parse(text).RootElement; }
                            catch (JsonException) { throw new Fail(400, "The body is not JSON"); }
                            result = Call(method, new P(root), me, ctx.Request.Headers["X-Session"].ToString());
                        }
                    }
                }
                if (result is byte[] data)
                {
                    ctx.Response.ContentType = "application/octet-stream";
                    await ctx.Response.Body.WriteAsync(data);
                    return;
                }
                reply = JsonSerializer.Serialize(result, result.GetType(), Json);
            }
            catch (Fail f)
            {
                code = f.Code;
                reply = f.Message;
                type = "text/plain; charset=utf-8";
            }
            ctx.Response.StatusCode = code;
            ctx.Response.ContentType = type;
            await ctx.Response.WriteAsync(reply);
        }

        string Upload(string fileName, byte[] data)
        {
            var name = Guid.NewGuid().ToString("N") + Path.GetExtension(fileName ?? "").ToLowerInvariant();
            files[name] = data;
            return name;
        }

        object Call(string method, P p, User me, string session)
        {
            switch (method)
            {
                case "PING": return true;
                case "LOGIN":
                {
                    var u = users.FirstOrDefault(x => Same(x.Login, p.Str("LOGIN")));
                    var password = p.Str("PASSWORD");
                    if (u != null && !string.IsNullOrEmpty(password) && u.OneTimePassword == password)
                        u.OneTimePassword = null;
                    else if (u == null || u.Password != password)
                        throw new Fail(401, "Wrong login or password");
                    return SignIn(u);
                }
                case "LOGINBYTOKEN":
                    return SignIn(users.FirstOrDefault(x => !string.IsNullOrEmpty(x.Token) && x.Token == p.Str("TOKEN")) ?? throw new Fail(401, "Unknown QR code"));
                case "LOGINOAUTH":
                {
                    var token = p.Str("TOKEN") ?? "";
                    int colon = token.IndexOf(':');
                    long provider = p.Num("PROVIDER");
                    if ((provider != 3 && provider != 4) || colon < 0 || token.Substring(0, colon) != provider.ToString())
                        throw new Fail(401, "Sign-in was not confirmed");
                    var email = token.Substring(colon + 1);
                    return SignIn(users.FirstOrDefault(x => !string.IsNullOrEmpty(x.Email) && Same(x.Email, email)) ?? throw new Fail(401, "No user with the e-mail " + email));
                }
                case "SENDTEMPPASSWORD":
                {
                    var login = p.Str("LOGIN");
                    var u = users.FirstOrDefault(x => Same(x.Login, login) || (!string.IsNullOrEmpty(login) && (Same(x.Email, login) || x.Phone == login)));
                    bool sms = Same(p.Str("TYPE"), "SMS");
                    if (u == null || !(sms || Same(p.Str("TYPE"), "EMAIL")) || (sms ? u.Phone : u.Email) == "") return false;
                    u.OneTimePassword = random.Next(100000, 1000000).ToString();
                    Program.Send((sms ? "SMS to " + u.Phone : "E-mail to " + u.Email) + " (" + u.Login + "): your temporary password is " + u.OneTimePassword);
                    return true;
                }
                case "RECOVERPASSWORD":
                {
                    var u = users.FirstOrDefault(x => Same(x.Login, p.Str("LOGIN")));
                    if (u == null || u.Email == "") return false;
                    u.OneTimePassword = random.Next(100000, 1000000).ToString();
                    Program.Send("E-mail to " + u.Email + " (" + u.Login + "): password recovery: sign in with the one-time password " + u.OneTimePassword + " and change your password");
                    return true;
                }
                case "LOGOUT": sessions.Remove(session); return true;
                case "CHANGEPASSWORD":
                {
                    var nw = p.Str("NEWPASSWORD");
                    if (me.Password != p.Str("OLDPASSWORD")) return new ChangePasswordOut(false, "The old password is wrong");
                    if (string.IsNullOrEmpty(nw)) return new ChangePasswordOut(false, "The new password is empty");
                    me.Password = nw;
                    return new ChangePasswordOut(true, "The password is changed");
                }
                case "GETCONTACTS":
                {
                    var found = p.Has("LOGINS")
                        ? p.List("LOGINS").Select(x => users.FirstOrDefault(u => Same(u.Login, x.Self.ToString())))
                        : p.List("USERIDS").Select(x => FindUser(x.Self.ToString()));
                    return found.Where(u => u != null).Select(u => new ContactOut(u.Id, u.Login, u.Name, u.Photo, u.Email, u.Phone)).ToList();
                }
                case "GETUSERS":
                {
                    var like = p.Str("LIKESTR") ?? "";
                    return users.Where(u => u.Name.Contains(like, StringComparison.OrdinalIgnoreCase) || u.Login.Contains(like, StringComparison.OrdinalIgnoreCase))
                        .Select(u => new UserOut(u.Id, u.Login, u.Name, u.Email, u.Phone)).ToList();
                }
                case "UPLOADLOG":
                    logs.Add(p.Str("TEXT") ?? "");
                    Console.WriteLine("Log received from " + me.Login + ": " + (p.Str("TEXT") ?? "").Length + " characters");
                    return true;
                case "SMARTTASKS.GETTEAMMEMBERS":
                {
                    var team = users.Where(u => Same(u.Head, me.Id)).ToList();
                    if (team.Count == 0) return new List<TeamMemberOut>();
                    team.Insert(0, me);
                    return team.Select(u => new TeamMemberOut(u.Id, u == me, tasks.Count(t => Same(t.PerformerId, u.Id) && IsOpen(t)))).ToList();
                }
                case "SMARTTASKS.GETFOLDERS":
                {
                    var members = Members(p);
                    int type = (int)p.Num("TYPE");
                    return folders.Select(f => new FolderOut(f.Code, f.Name, tasks.Count(t => Of(t, members, type) && In(f, t)))).ToList();
                }
                case "SMARTTASKS.GETTASKS":
                {
                    var members = Members(p);
                    int type = (int)p.Num("TYPE");
                    var folder = Folder(p.Str("FOLDERID"));
                    return tasks.Where(t => folder != null && Of(t, members, type) && In(folder, t)).OrderBy(t => t.DatePlan).Select(Item).ToList();
                }
                case "SMARTTASKS.GETTASKSCOUNT":
                {
                    var folder = Folder(p.Str("FOLDERID"));
                    return Members(p).Select(id => new TeamMemberOut(id, users.Any(u => Same(u.Head, id)),
                        tasks.Count(t => folder != null && Same(t.PerformerId, id) && IsOpen(t) && In(folder, t)))).ToList();
                }
                case "SMARTTASKS.GETTASKPARTICIPANTS":
                    return users.Select(u => new MemberOut(u.Id)).ToList();
                case "DESKTOP.TASK.GETINFO":
                    return Details(FindTask(p.Num("ID")) ?? throw new Fail(404, "No task " + p.Str("ID")), me);
                case "DESKTOP.TASK.COMPLETE":
                {
                    var t = FindTask(p.Num("ID"));
                    var status = p.Str("Status") ?? "";
                    if (t == null || !(status == "+" || status == "-" || status == "") || !(Same(me.Id, t.PerformerId) || Same(me.Id, t.DeclarerId)))
                        return false;
                    if (t.Status == status || (status == "" && IsOpen(t))) return true;
                    t.Status = status;
                    t.DateFact = status == "" ? DateTime.MinValue : Now();
                    var text = p.Str("Text");
                    Log(t, me, StatusText(status) + (string.IsNullOrEmpty(text) ? "" : ": " + text));
                    return true;
                }
                case "DESKTOP.TASK.ADD":
                {
                    var t = new TaskRec { Id = tasks.Count == 0 ? 1 : tasks.Max(x => x.Id) + 1, AddedById = me.Id, DateAdd = Now() };
                    Fill(t, p, me);
                    tasks.Add(t);
                    Log(t, me, "Task created");
                    return t.Id.ToString(CultureInfo.InvariantCulture);
                }
                case "DESKTOP.UPDATETASK":
                {
                    var t = FindTask(p.Num("ID"));
                    if (t == null || !(Same(me.Id, t.DeclarerId) || Same(me.Id, t.AddedById))) return false;
                    var copy = new TaskRec();
                    try { Fill(copy, p, me); }
                    catch (Fail) { return false; }
                    var changes = new List<string>();
                    if (copy.Name != t.Name) changes.Add("name");
                    if (copy.Descript != t.Descript) changes.Add("description");
                    if (!Same(copy.PerformerId, t.PerformerId)) changes.Add("performer");
                    if (!Same(copy.DeclarerId, t.DeclarerId)) changes.Add("initiator");
                    if (copy.DatePlan != t.DatePlan) changes.Add("due date");
                    if (copy.DateRemind != t.DateRemind) changes.Add("reminder");
                    if (copy.Priority != t.Priority) changes.Add("priority");
                    if (!copy.Participants.SequenceEqual(t.Participants)) changes.Add("participants");
                    Fill(t, p, me);
                    if (changes.Count > 0) Log(t, me, "Task changed: " + string.Join(", ", changes));
                    return true;
                }
                case "DESKTOP.DELETETASK":
                {
                    var t = FindTask(p.Num("ID"));
                    return t != null && Same(me.Id, t.DeclarerId) && tasks.Remove(t);
                }
                case "DESKTOP.TASK.ADDCOMMENT":
                {
                    var t = FindTask(p.Num("id"));
                    var text = p.Str("text");
                    if (t == null || string.IsNullOrWhiteSpace(text)) return false;
                    t.Comments.Add(new Note(me.Id, me.Name, Now(), text));
                    Log(t, me, "Comment added");
                    return true;
                }
                case "DESKTOP.TASK.GETATTACHMENT":
                {
                    var a = FindTask(p.Num("id"))?.Attachments.FirstOrDefault(x => x.Ndor == p.Num("ndor")) ?? throw new Fail(404, "No such attachment");
                    var pdf = Path.ChangeExtension(a.TempName, "pdf");
                    return new AttachmentFileOut(a.Id, a.TempName, !Same(pdf, a.TempName) && files.ContainsKey(pdf));
                }
                case "DESKTOP.TASK.ADDATTACHMENT":
                {
                    var t = FindTask(p.Num("id"));
                    var fileName = p.Str("fileName");
                    var tempName = p.Str("tempName");
                    if (t == null || string.IsNullOrWhiteSpace(fileName) || tempName == null || !files.ContainsKey(tempName)) return false;
                    AddAtt(t, Path.GetFileName(fileName), tempName, me.Id, Now(), false);
                    Log(t, me, "Attachment added: " + Path.GetFileName(fileName));
                    return true;
                }
                case "DESKTOP.TASK.DELETEATTACH":
                {
                    var t = FindTask(p.Num("id"));
                    return t != null && DeleteAtt(t, t.Attachments.FirstOrDefault(x => x.Ndor == p.Num("ndor")), me);
                }
                case "DELETEATTACHMENTBYID":
                {
                    var t = tasks.FirstOrDefault(x => x.Attachments.Any(a => a.Id == p.Num("id")));
                    return t != null && DeleteAtt(t, t.Attachments.First(a => a.Id == p.Num("id")), me);
                }
                default: throw new Fail(404, "Unknown method " + method);
            }
        }

        LoginOut SignIn(User u)
        {
            var token = Guid.NewGuid().ToString("N");
            sessions[token] = u.Id;
            return new LoginOut(token, u.Id, u.Name);
        }

        List<string> Members(P p)
        {
            return p.List("MEMBERS").Select(m => m.Self.ValueKind == JsonValueKind.String ? m.Self.GetString() : m.Str("USERID"))
                .Where(id => !string.IsNullOrEmpty(id)).Select(Id).Distinct().ToList();
        }

        FolderDef Folder(string code) { return folders.FirstOrDefault(f => f.Code == (code ?? "")); }

        static bool Of(TaskRec t, List<string> members, int type)
        {
            return members.Contains(Id(type == 1 ? t.DeclarerId : t.PerformerId));
        }

        static bool In(FolderDef f, TaskRec t)
        {
            switch (f.Filter)
            {
                case "open": return IsOpen(t);
                case "overdue": return IsOpen(t) && t.DatePlan < DateTime.Now;
                case "done": return t.Status == "+";
                case "cancelled": return t.Status == "-";
                default: return true;
            }
        }

        bool DeleteAtt(TaskRec t, Att a, User me)
        {
            if (a == null || !(Same(me.Id, a.UserId) || Same(me.Id, t.DeclarerId))) return false;
            t.Attachments.Remove(a);
            Log(t, me, "Attachment deleted: " + a.FileName);
            return true;
        }

        /// <summary>ADD / UPDATETASK parameters into a task, after checking them.</summary>
        void Fill(TaskRec t, P p, User me)
        {
            var performer = FindUser(p.Str("USERID")) ?? throw new Fail(400, "Unknown performer");
            var initiator = string.IsNullOrEmpty(p.Str("INITIATOR")) ? me : FindUser(p.Str("INITIATOR")) ?? throw new Fail(400, "Unknown initiator");
            var name = p.Str("NAME")?.Trim();
            if (string.IsNullOrEmpty(name)) throw new Fail(400, "The task has no name");
            if (!p.Has("DATE")) throw new Fail(400, "The task has no due date");
            var participants = new List<Participant>();
            foreach (var x in p.List("PARTICIPANTS"))
            {
                var id = Id(x.Str("UserId"));
                if (!string.IsNullOrEmpty(id) && FindUser(id) == null) throw new Fail(400, "Unknown participant " + id);
                var fio = string.IsNullOrEmpty(id) ? x.Str("UserFio") ?? "" : UserName(id);
                if (fio != "" && !participants.Contains(new Participant(id ?? "", fio))) participants.Add(new Participant(id ?? "", fio));
            }
            t.PerformerId = performer.Id;
            t.DeclarerId = initiator.Id;
            t.Name = name;
            t.Descript = p.Str("TEXT") ?? "";
            t.DatePlan = p.Date("DATE");
            t.DateRemind = p.Date("DATEREMIND");
            t.Priority = (int)p.Num("PRIORITY");
            t.Participants = participants;
        }

        TaskItemOut Item(TaskRec t)
        {
            return Copy(t, new TaskItemOut());
        }

        T Copy<T>(TaskRec t, T o) where T : TaskItemOut
        {
            o.Id = t.Id; o.Name = t.Name; o.PerformerId = t.PerformerId; o.Performer = UserName(t.PerformerId);
            o.DeclarerId = t.DeclarerId; o.Declarer = UserName(t.DeclarerId); o.Status = t.Status; o.DatePlan = t.DatePlan;
            o.DateFact = t.DateFact; o.Priority = t.Priority; o.HasOrig = t.Attachments.Count > 0 ? 1 : 0;
            o.Arso = t.Arso; o.KeyValue = t.KeyValue; o.KidCopy = t.KidCopy;
            return o;
        }

        TaskDetailsOut Details(TaskRec t, User me)
        {
            var o = Copy(t, new TaskDetailsOut());
            o.AddedFio = UserName(t.AddedById); o.DateAdd = t.DateAdd; o.Descript = t.Descript; o.DateRemind = t.DateRemind;
            o.Participants = t.Participants.ToList();
            o.Comments = t.Comments.OrderBy(c => c.Date).ToList();
            o.History = t.History.OrderBy(h => h.Date).ToList();
            o.Attachments = t.Attachments.Select(a => new AttachmentOut(a.Id, a.Ndor, a.FileName, a.TempName, UserName(a.UserId), a.DateAdd,
                Same(a.UserId, me.Id), Path.GetExtension(a.FileName ?? "").TrimStart('.').ToLowerInvariant(), a.IsSign)).ToList();
            return o;
        }
    }
}
