// Stand-in for the organisation's server (tenant service, sign-in, common and crash API), which cannot be had; written for this project.
using System.Text;
using System.Text.RegularExpressions;
using ImaapServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ImaapServer
{
    internal static class Program
    {
        public static void Main(string[] args) => ServerHost.Create(args).Run();
    }
}

/// <summary>
/// Builds the server: <c>--urls</c> (default http://127.0.0.1:5080, 127.0.0.1 only), <c>--user NAME</c> (who signs in;
/// default the data file's SignInUser), <c>--data PATH</c> (default data.json beside the assembly). Each call has fresh
/// in-memory state (the <see cref="ServerState"/> singleton in app.Services).
/// </summary>
public static class ServerHost
{
    static readonly JsonSerializerSettings Incoming = new() { DateParseHandling = DateParseHandling.None };

    public static WebApplication Create(string[] args)
    {
        args ??= Array.Empty<string>();
        var here = Path.GetDirectoryName(typeof(ServerHost).Assembly.Location);
        var urls = Option(args, "urls") ?? "http://127.0.0.1:5080";
        foreach (var url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries))
            if (new Uri(url).Host != "127.0.0.1")
                throw new ArgumentException($"the server binds to 127.0.0.1 only, not '{url}'");
        var dataPath = Option(args, "data") ?? Path.Combine(here, "data.json");
        var data = JsonConvert.DeserializeObject<DataFile>(File.ReadAllText(dataPath));
        var state = new ServerState(data, Option(args, "user"));

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = Array.Empty<string>(), ContentRootPath = here });
        builder.WebHost.UseUrls(urls);
        builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
        builder.Services.AddSingleton(state);
        var app = builder.Build();

        // A body that is not JSON is the client's mistake: 400, not 500.
        app.Use(async (ctx, next) =>
        {
            try { await next(); }
            catch (JsonException e) when (!ctx.Response.HasStarted)
            {
                ctx.Response.StatusCode = 400;
                await ctx.Response.WriteAsync("Bad JSON: " + e.Message);
            }
        });

        app.MapGet("/", () => Results.Text($"Stand-in server for {data.Tenant.Name}; signing in as {state.SignInUser.Login}.\n"));
        MapTenant(app, state);
        MapIdentity(app, state);
        MapPages(app, state);
        MapPlaces(app, state);

        var common = app.MapGroup("/common/api/mobile").AddEndpointFilter(RequireToken(state));
        MapCommon(common, state);
        var crash = app.MapGroup("/crash").AddEndpointFilter(RequireToken(state));
        MapCrashes(crash, state);
        MapAttachments(crash, state);
        MapRouteRisks(crash, state);
        MapAutoPopulate(crash, state);
        return app;
    }

    // ------------------------------------------------------------------ helpers

    static string Option(string[] args, string name)
    {
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--" + name && i + 1 < args.Length) return args[i + 1];
            if (args[i].StartsWith("--" + name + "=")) return args[i].Substring(name.Length + 3);
        }
        return null;
    }

    static IResult Json(object o, int status = 200) =>
        Results.Content(JsonConvert.SerializeObject(o), "application/json; charset=utf-8", Encoding.UTF8, status);

    static async Task<T> Read<T>(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body, Encoding.UTF8);
        var text = await reader.ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? default : JsonConvert.DeserializeObject<T>(text, Incoming);
    }

    static string BaseUrl(HttpRequest r) => $"{r.Scheme}://{r.Host}/";

    static Message Info(string text, string key = null, MessageType type = MessageType.Information) => new()
    {
        MessageType = type, MessageText = text, MessageKey = key, MessageValueType = MessageValueType.VALUE
    };

    static ResponseDto<T> Ok<T>(T data, string message = null) =>
        new() { Data = data, Status = ResponseStatus.Success, ResponseMessages = message == null ? new() : new() { Info(message) } };

    static ResponseDto<T> Refuse<T>(string message, string key = null, T data = default, ResponseStatus status = ResponseStatus.Error) =>
        new() { Data = data, Status = status, ResponseMessages = new() { Info(message, key, status == ResponseStatus.Error ? MessageType.Error : MessageType.Warning) } };

    static UserInfo User(HttpContext ctx) => (UserInfo)ctx.Items["user"];

    static string B64Url(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>An unsigned JWT (alg none, empty signature) for the user, valid one hour.</summary>
    public static string Token(UserInfo u, string issuer, string scope = "imaapcrashapi", string clientId = "imaap_mobile_client")
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var payload = new { iss = issuer, aud = "imaapcrashapi", sub = u.Login, name = u.FullName, email = u.Email, role = u.Role,
                            scope, client_id = clientId, iat = now, nbf = now, exp = now + 3600 };
        return B64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + B64Url(JsonConvert.SerializeObject(payload)) + ".";
    }

    /// <summary>The user named by a token of this server whose exp is still ahead; else null.</summary>
    static UserInfo UserOfToken(ServerState state, string token)
    {
        try
        {
            var parts = (token ?? "").Replace("Bearer ", "").Split('.');
            if (parts.Length < 2) return null;
            var p = parts[1].Replace('-', '+').Replace('_', '/');
            p = p.PadRight(p.Length + (4 - p.Length % 4) % 4, '=');
            var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(p)));
            if ((long?)claims["exp"] is not long exp || exp < DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return null;
            return state.FindUser((string)claims["sub"]);
        }
        catch (Exception) { return null; }
    }

    /// <summary>API calls need x-bif-private-token (x-app-client-token is a placeholder and taken as sent).</summary>
    static Func<EndpointFilterInvocationContext, EndpointFilterDelegate, ValueTask<object>> RequireToken(ServerState state) =>
        async (ctx, next) =>
        {
            var user = UserOfToken(state, ctx.HttpContext.Request.Headers["x-bif-private-token"].FirstOrDefault());
            if (user == null)
                return Json(Refuse<object>("Unauthorized: no valid x-bif-private-token"), 401);
            ctx.HttpContext.Items["user"] = user;
            return await next(ctx);
        };

    static string Page(string title, string body) =>
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\"><title>{title}</title></head><body>{body}</body></html>";

    static IResult Html(string title, string body) => Results.Content(Page(title, body), "text/html; charset=utf-8");

    // ------------------------------------------------------------------ tenant service

    class TenantRequest
    {
        public string EmailId { get; set; }
        public string TenantCode { get; set; }
        public string DateTime { get; set; }
        public string OrganizationDomain { get; set; }
        public string RegistrationKey { get; set; }
    }

    static void MapTenant(WebApplication app, ServerState state)
    {
        var tenant = state.Data.Tenant;

        bool Known(TenantRequest t)
        {
            var email = (t?.EmailId ?? t?.OrganizationDomain ?? "").Trim();
            var code = (t?.TenantCode ?? t?.RegistrationKey ?? "").Trim();
            var domain = email.Contains('@') ? email.Substring(email.LastIndexOf('@') + 1) : "";
            return (domain.Length > 0 && string.Equals(domain, tenant.Domain, StringComparison.OrdinalIgnoreCase))
                || (code.Length > 0 && code == tenant.RegistrationKey);
        }

        object Answer(HttpRequest r) => new
        {
            ApiUrls = new
            {
                CommonApiUrl = BaseUrl(r) + "common/", CrashApiUrl = BaseUrl(r) + "crash", IdServerUrl = BaseUrl(r) + "id/",
                CollisionSketchUrl = BaseUrl(r) + "sketch/", ImaapWebApplicationUrl = BaseUrl(r) + "web/",
                ModifiedOn = tenant.SettingsDate
            },
            Resources = tenant.Labels
        };

        async Task<IResult> Handle(HttpContext ctx, bool latest)
        {
            if (string.IsNullOrEmpty(ctx.Request.Headers["TenantRegisterationAuthorization"].FirstOrDefault()))
                return Json(Refuse<object>("The TenantRegisterationAuthorization header is missing."), 401);
            var t = (await Read<RequestDto<TenantRequest>>(ctx.Request))?.Data;
            if (!Known(t))
                return Json(Refuse<object>("No organisation is registered for that e-mail address or registration key."));
            if (latest && DateTimeOffset.TryParse(t.DateTime, null, System.Globalization.DateTimeStyles.AssumeUniversal, out var sent)
                && sent.UtcDateTime >= tenant.SettingsDate.ToUniversalTime().AddSeconds(-1))
                return Json(Ok<object>(null));
            return Json(Ok(Answer(ctx.Request)));
        }

        // Block bodies: an expression lambda on HttpContext would bind as a RequestDelegate and drop the IResult.
        app.MapPost("/tenant/api/tenant/register", async (HttpContext ctx) => { return await Handle(ctx, false); });
        app.MapPost("/tenant/api/tenant/latest", async (HttpContext ctx) => { return await Handle(ctx, true); });
    }

    // ------------------------------------------------------------------ sign-in stand-in

    static void MapIdentity(WebApplication app, ServerState state)
    {
        // Unlike an OpenID Connect provider, which must publish a jwks_uri and sign the tokens it
        // issues, this stub's discovery document names no key set and offers only the none
        // algorithm, so the tokens it hands out carry an empty signature.
        app.MapGet("/id/.well-known/openid-configuration", (HttpRequest r) =>
        {
            var id = BaseUrl(r) + "id/";
            return Json(new
            {
                issuer = id.TrimEnd('/'), authorization_endpoint = id + "connect/authorize", end_session_endpoint = id + "connect/endsession",
                response_types_supported = new[] { "token" }, scopes_supported = new[] { "imaapcrashapi" },
                grant_types_supported = new[] { "implicit" }, id_token_signing_alg_values_supported = new[] { "none" }
            });
        });

        // Signs in at once (no form) as --user, or as login_hint when the data file knows it.
        app.MapGet("/id/connect/authorize", (HttpRequest r) =>
        {
            string Q(string name) => r.Query[name].FirstOrDefault();
            string client_id = Q("client_id"), scope = Q("scope"), redirect_uri = Q("redirect_uri"), login_hint = Q("login_hint");
            var stateValue = Q("state");
            if (string.IsNullOrEmpty(redirect_uri))
                return Results.BadRequest("redirect_uri is required");
            var user = state.FindUser(login_hint) ?? state.SignInUser;
            var token = Token(user, BaseUrl(r) + "id", scope ?? "imaapcrashapi", client_id ?? "imaap_mobile_client");
            var fragment = $"access_token={token}&token_type=Bearer&expires_in=3600&scope={Uri.EscapeDataString(scope ?? "imaapcrashapi")}";
            if (stateValue != null) fragment += "&state=" + Uri.EscapeDataString(stateValue);
            return Results.Redirect(redirect_uri + "#" + fragment);
        });

        app.MapGet("/id/connect/endsession", (HttpRequest r) =>
        {
            var back = r.Query["post_logout_redirect_uri"].FirstOrDefault();
            return string.IsNullOrEmpty(back) ? Html("Signed out", "<p>You are signed out.</p>") : Results.Redirect(back);
        });

        app.MapGet("/id/Identity/Account/Logout", () => Html("Signed out", "<h1>Signed out</h1><p>You are signed out of the organisation's server.</p>"));
    }

    // ------------------------------------------------------------------ web pages and files

    static void MapPages(WebApplication app, ServerState state)
    {
        app.MapGet("/web/", (HttpRequest r) =>
        {
            var user = UserOfToken(state, r.Query["x-bif-private-token"].FirstOrDefault());
            string crashes;
            lock (state) crashes = state.Crashes.Count.ToString();
            var who = user == null ? "<p>Not signed in.</p>" : $"<p id=\"user\">Signed in as {System.Net.WebUtility.HtmlEncode(user.FullName)}.</p>";
            return Html(state.Data.Tenant.Name, $"<h1>{System.Net.WebUtility.HtmlEncode(state.Data.Tenant.Name)}</h1>{who}<p>{crashes} crash records on the server.</p>");
        });

        app.MapGet("/sketch/", () => Html("Collision sketch",
            "<canvas id=\"sketch\" width=\"600\" height=\"400\" style=\"border:1px solid #888;touch-action:none\"></canvas>" +
            "<script>var c=document.getElementById('sketch'),x=c.getContext('2d'),d=false;x.fillStyle='#fff';x.fillRect(0,0,c.width,c.height);" +
            "x.lineWidth=3;function p(e){var r=c.getBoundingClientRect(),t=e.touches?e.touches[0]:e;return[t.clientX-r.left,t.clientY-r.top];}" +
            "c.onpointerdown=function(e){d=true;var q=p(e);x.beginPath();x.moveTo(q[0],q[1]);};" +
            "c.onpointermove=function(e){if(!d)return;var q=p(e);x.lineTo(q[0],q[1]);x.stroke();};c.onpointerup=function(){d=false;};" +
            "function ConvertToBase64(){return c.toDataURL('image/png');}</script>"));

        app.MapGet("/files/{id:long}/{name}", (long id) =>
        {
            StoredAttachment a;
            lock (state) state.Attachments.TryGetValue(id, out a);
            if (a == null) return Results.NotFound();
            var type = Path.GetExtension(a.FileName ?? "").ToLowerInvariant() switch
            {
                ".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg", ".mp4" => "video/mp4", ".mov" => "video/quicktime", _ => "application/octet-stream"
            };
            return Results.File(a.Data ?? Array.Empty<byte>(), type, a.FileName);
        });
    }

    // ------------------------------------------------------------------ map service (/map): place search and styles

    static void MapPlaces(WebApplication app, ServerState state)
    {
        // Geocoding as Mapbox answers it: the places of the data file whose name holds the text (none: an empty list).
        app.MapGet("/map/geocoding/v5/mapbox.places/{text}.json", (string text) => Json(new
        {
            type = "FeatureCollection",
            query = text.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries),
            features = state.Data.Places.Where(p => p.Name.Contains(text.Trim(), StringComparison.OrdinalIgnoreCase)).Select(p => new
            {
                id = "place." + (state.Data.Places.IndexOf(p) + 1), type = "Feature", text = p.Name, place_name = p.Name + ", " + state.Data.Tenant.Name,
                bbox = new[] { p.Long - 0.01, p.Lat - 0.01, p.Long + 0.01, p.Lat + 0.01 }, center = new[] { p.Long, p.Lat }
            }).ToList()
        }));

        // Mapbox serves styles under /styles/v1/{username} and /styles/v1/{username}/{style_id}
        // and requires an access_token. This stub lists one fixed style, ignores any token, and
        // matches only the last path segment against the style id, so any owner part of the path
        // is disregarded.
        var styles = new[] { new { id = "streets", name = "Streets", owner = "demo" } };
        app.MapGet("/map/styles/v1", () => Json(styles));
        app.MapGet("/map/styles/v1/{**path}", (string path) =>
            styles.FirstOrDefault(x => x.id == path.Split('/').Last()) is { } style ? Json(style) : Results.NotFound());
    }

    // ------------------------------------------------------------------ common API (/common/api/mobile)

    static void MapCommon(RouteGroupBuilder g, ServerState s)
    {
        g.MapGet("/privileges", (HttpContext c) => Json(Ok(s.MasterData(User(c)))));
        g.MapGet("/settings", () => Json(Ok(s.Settings())));
        g.MapGet("/user", (HttpContext c) => Json(Ok(s.UserOf(User(c)))));
        g.MapGet("/datasecurity", (HttpContext c) => Json(Ok(s.DataSecurityOf(User(c)))));
        g.MapGet("/lookupmasters", (long? timestamp) => Json(Ok(s.LookupMasters(timestamp ?? 0))));
        g.MapGet("/lookupdetails", (long? timestamp) => Json(Ok(s.LookupDetails(timestamp ?? 0))));
        g.MapGet("/formfields", (long? timestamp) => Json(Ok(s.FormFields(timestamp ?? 0))));
        g.MapGet("/fieldtypes", () => Json(Ok(s.FieldTypeDetails())));
        g.MapGet("/forms", () => Json(Ok(s.FormsList())));
        g.MapGet("/autopopulate", () => Json(Ok(s.AutoPopulateValues())));
        // Changes since a unix-seconds time (timestamp, or since); lists are empty, never null, when nothing changed.
        g.MapGet("/refresh", (long? timestamp, long? since) =>
        {
            var t = timestamp ?? since ?? 0;
            return Json(Ok(new { ApplicationSettings = t <= 0 ? s.Settings() : s.Settings(t), LookupDetails = t <= 0 ? s.LookupDetails() : s.LookupDetails(t) }));
        });
    }

    // ------------------------------------------------------------------ crash records (/crash/api/crashdetails, /crash/api/crashes)

    static void MapCrashes(RouteGroupBuilder g, ServerState s)
    {
        // Save (E1): a new crash gets ids and a reference number; an older RowVersion than the stored one is a conflict.
        g.MapPost("/api/crashdetails", async (HttpContext c) =>
        {
            var arf = await Read<Arf>(c.Request);
            var user = User(c);
            if (arf?.Crash?.FieldValues == null)
                return Json(Refuse<object>("The crash record has no crash details."));
            if (!user.CanSaveCrash)
                return Json(Refuse<object>("You are not allowed to save crash records."));
            lock (s)
            {
                var id = arf.Crash.Id > 0 ? arf.Crash.Id : arf.Id;
                StoredCrash stored = null;
                if (id > 0 && !s.Crashes.TryGetValue(id, out stored))
                    return Json(Refuse<object>($"Crash record {id} does not exist on the server."));
                if (stored != null && arf.RowVersion < stored.Arf.RowVersion)
                    return Json(Refuse<object>("This crash record was changed by another user since you downloaded it.",
                        "Messages.RECORD_UPDATED_BY_OTHER_USER", new { CrashDetails = s.Outgoing(stored, BaseUrl(c.Request)), CrashId = id,
                        Vehicles = new List<long>(), Casualties = new List<long>(), CrashRecordValidationDetails = s.Validation(stored.Arf) },
                        ResponseStatus.Question));
                if (stored == null)
                {
                    id = s.NewCrashId();
                    stored = new StoredCrash { CreatedBy = user.Login };
                }
                arf.Id = arf.Crash.Id = id;
                arf.RowVersion = (stored.Arf?.RowVersion ?? 0) + 1;
                arf.Vehicles = arf.Vehicles?.Where(v => !v.IsRemoved).ToList();
                arf.Casualties = arf.Casualties?.Where(v => !v.IsRemoved).ToList();
                foreach (var v in arf.Vehicles ?? new()) if (v.Id <= 0) v.Id = s.NewVehicleId();
                foreach (var v in arf.Casualties ?? new()) if (v.Id <= 0) v.Id = s.NewCasualtyId();
                if (string.IsNullOrWhiteSpace(s.CrashValue(arf, "ReferenceNumber")))
                    s.SetCrashValue(arf, "ReferenceNumber", $"CR-{DateTime.UtcNow:yyyy}-{id:D5}");
                arf.Attachments = null;
                stored.Arf = ServerState.Clone(arf);
                stored.SavedAt = DateTime.UtcNow;
                s.Crashes[id] = stored;
                var validation = s.Validation(stored.Arf, out var missing);
                return Json(Ok(new
                {
                    CrashDetails = s.Outgoing(stored, BaseUrl(c.Request)), CrashId = id,
                    Vehicles = (arf.Vehicles ?? new()).Select(v => v.Id).ToList(), Casualties = (arf.Casualties ?? new()).Select(v => v.Id).ToList(),
                    CrashRecordValidationDetails = validation
                }, missing == 0 ? "The crash record was saved." : $"The crash record was saved; {missing} required field(s) are still empty."));
            }
        });

        // Records by id (id 0 = the blank template for a new record); unknown ids are left out.
        g.MapPost("/api/crashdetails/byids", async (HttpContext c) =>
        {
            var ids = await Read<List<long>>(c.Request) ?? new();
            lock (s)
                return Json(Ok(ids.Select(id => id == 0 ? s.Template()
                    : s.Crashes.TryGetValue(id, out var x) ? s.Outgoing(x, BaseUrl(c.Request)) : null).Where(a => a != null).ToList()));
        });

        g.MapGet("/api/crashes/recent", (HttpContext c) =>
        {
            lock (s)
                return Json(Ok(Visible(s, User(c)).OrderByDescending(x => Sortable(s, x)).Take(10).Select(x => s.ListingRow(x, BaseUrl(c.Request))).ToList()));
        });

        g.MapPost("/api/crashes/mobilesearch", async (HttpContext c) =>
        {
            var q = await Read<SearchCrashRequest>(c.Request) ?? new();
            DateTime? Day(string unix) => long.TryParse(unix, out var v) ? DateTimeOffset.FromUnixTimeSeconds(v).UtcDateTime.Date : null;
            var from = Day(q.FromDate);
            var to = Day(q.ToDate);
            lock (s)
            {
                var found = Visible(s, User(c)).Where(x =>
                {
                    var date = Day(s.CrashValue(x.Arf, "CrashDate"));
                    long.TryParse(s.CrashValue(x.Arf, "CrashSeverityId"), out var severity);
                    return (from == null || date >= from) && (to == null || date <= to)
                        && (string.IsNullOrEmpty(q.CrashReferenceNumber)
                            || (s.CrashValue(x.Arf, "ReferenceNumber") ?? "").Contains(q.CrashReferenceNumber, StringComparison.OrdinalIgnoreCase))
                        && (q.CrashSeverity == 0 || severity == q.CrashSeverity);
                });
                return Json(Ok(found.OrderByDescending(x => Sortable(s, x)).Select(x => s.ListingRow(x, BaseUrl(c.Request))).ToList()));
            }
        });

        // Online delete (E3): the ids deleted, and one message.
        g.MapPost("/api/crashes", async (HttpContext c) =>
        {
            var requests = await Read<List<CrashDeleteRequest>>(c.Request) ?? new();
            if (!User(c).CanDeleteCrash)
                return Json(Refuse("You are not allowed to delete crash records.", "Messages.CRASH_DELETE_REQUEST_DENIED", new List<long>()));
            lock (s)
            {
                var deleted = requests.Select(r => r.CrashId).Where(id => DeleteCrash(s, id)).ToList();
                return deleted.Count == 0
                    ? Json(Refuse("No crash record was deleted: the server has none of them.", null, deleted))
                    : Json(Ok(deleted, deleted.Count == 1 ? "The crash record was deleted." : $"{deleted.Count} crash records were deleted."));
            }
        });

        // Queued offline deletes (E8): a stale RowVersion → Question + WrongVersionedRecords (the rest are deleted);
        // an unknown id → Error + MissedRecords, and nothing is deleted.
        g.MapPost("/api/crashes/mobile", async (HttpContext c) =>
        {
            var requests = await Read<List<CrashDeleteRequest>>(c.Request) ?? new();
            var result = new { WrongVersionedRecords = new List<long>(), MissedRecords = new List<long>() };
            if (!User(c).CanDeleteCrash)
                return Json(Refuse("You are not allowed to delete crash records.", "Messages.CRASH_DELETE_REQUEST_DENIED", result));
            lock (s)
            {
                foreach (var r in requests)
                {
                    if (!s.Crashes.TryGetValue(r.CrashId, out var x)) result.MissedRecords.Add(r.CrashId);
                    else if (r.RowVersion < x.Arf.RowVersion) result.WrongVersionedRecords.Add(r.CrashId);
                }
                if (result.MissedRecords.Count > 0)
                    return Json(Refuse($"Crash record(s) {string.Join(", ", result.MissedRecords)} do not exist on the server; nothing was deleted.", null, result));
                foreach (var r in requests.Where(r => !result.WrongVersionedRecords.Contains(r.CrashId))) DeleteCrash(s, r.CrashId);
                if (result.WrongVersionedRecords.Count > 0)
                    return Json(Refuse($"Crash record(s) {string.Join(", ", result.WrongVersionedRecords)} were changed by another user and were not deleted.",
                        null, result, ResponseStatus.Question));
                return Json(Ok(result, requests.Count == 1 ? "The crash record was deleted." : $"{requests.Count} crash records were deleted."));
            }
        });

        g.MapPost("/api/crashes/notify", async (HttpContext c) =>
        {
            var arf = await Read<Arf>(c.Request);
            lock (s) s.Notices.Add(new Notice { CrashId = arf?.Crash?.Id ?? arf?.Id ?? 0, User = User(c).Login, At = DateTime.UtcNow, Crash = arf });
            return Json(Ok(true, "The stakeholders were notified."));
        });
        g.MapGet("/api/crashes/notify", () => { lock (s) return Json(Ok(s.Notices.Select(n => new { n.CrashId, n.User, n.At }).ToList())); });
    }

    static IEnumerable<StoredCrash> Visible(ServerState s, UserInfo u) =>
        s.Crashes.Values.Where(x => !u.IsPrivateUser || x.CreatedBy == u.Login);

    static (string, long, long) Sortable(ServerState s, StoredCrash x) =>
        ((long.TryParse(s.CrashValue(x.Arf, "CrashDate"), out var d) ? d : 0).ToString("D12"),
         long.TryParse(s.CrashValue(x.Arf, "CrashTime"), out var t) ? t : 0, x.Arf.Id);

    static bool DeleteCrash(ServerState s, long id)
    {
        if (!s.Crashes.Remove(id)) return false;
        foreach (var a in s.Attachments.Values.Where(a => a.CrashId == id).ToList()) s.Attachments.Remove(a.Id);
        return true;
    }

    // ------------------------------------------------------------------ attachments (/crash/api/attachments/crash)

    static void MapAttachments(RouteGroupBuilder g, ServerState s)
    {
        // Upload (E10): the sync service deletes its copy when the answer carries a message, so success always has one.
        g.MapPost("/api/attachments/crash", async (HttpContext c) =>
        {
            var up = await Read<AttachmentUpload>(c.Request);
            if (up == null || string.IsNullOrWhiteSpace(up.FileName))
                return Json(Refuse<string>("The attachment has no file name."));
            byte[] bytes;
            try { bytes = string.IsNullOrEmpty(up.Base64String) ? Array.Empty<byte>() : Convert.FromBase64String(up.Base64String); }
            catch (FormatException) { return Json(Refuse<string>("The attachment's content is not base64.")); }
            lock (s)
            {
                if (!s.Crashes.ContainsKey(up.CrashId))
                    return Json(Refuse<string>($"Crash record {up.CrashId} does not exist on the server."));
                var count = s.Attachments.Values.Count(a => a.CrashId == up.CrashId);
                if (int.TryParse(up.MaxAttachments, out var max) && max > 0 && count >= max)
                    return Json(Refuse<string>($"A crash record can have at most {max} attachments."));
                var a = new StoredAttachment { Id = s.NewAttachmentId(), CrashId = up.CrashId, FileName = up.FileName, FilePath = up.FilePath, Data = bytes };
                s.Attachments[a.Id] = a;
                return Json(Ok(a.Id.ToString(), "The attachment was saved."));
            }
        });

        g.MapGet("/api/attachments/crash/{crashId:long}", (HttpContext c, long crashId) =>
        {
            lock (s)
                return Json(Ok(s.Attachments.Values.Where(a => a.CrashId == crashId).OrderBy(a => a.Id)
                    .Select(a => s.FileInfo(a, BaseUrl(c.Request), s.MaxAttachments())).ToList()));
        });

        // Delete (E5): the path ends with the url-encoded FileUrl (…/files/{id}/{name}) or a bare id.
        g.MapDelete("/api/attachments/crash/{**reference}", (HttpContext c) =>
        {
            var reference = Uri.UnescapeDataString(c.Request.Path.Value.Substring("/crash/api/attachments/crash/".Length).Replace('+', ' '));
            var m = Regex.Match(reference, @"/files/(\d+)(/|$)");
            if (!m.Success) m = Regex.Match(reference.Trim(), @"^(\d+)$");
            lock (s)
            {
                if (!m.Success || !s.Attachments.Remove(long.Parse(m.Groups[1].Value)))
                    return Json(Refuse("The attachment does not exist on the server.", null, false));
                return Json(Ok(true, "The attachment was deleted."));
            }
        });
    }

    // ------------------------------------------------------------------ route risks (/crash/api/routerisk)

    static void MapRouteRisks(RouteGroupBuilder g, ServerState s)
    {
        g.MapGet("/api/routerisk/masters", () => Json(Ok(s.RouteRiskMastersList())));

        // Save with version check: stale → Skipped (with the stored version), IsRemoved → Removed, else Saved.
        g.MapPost("/api/routerisk/data", async (HttpContext c) =>
        {
            var items = await Read<List<RouteRisk>>(c.Request) ?? new();
            lock (s)
            {
                var results = items.Select(item =>
                {
                    s.RouteRisks.TryGetValue(item.Id, out var stored);
                    if (stored != null && item.RowVersion < stored.RowVersion)
                        return new { stored.Id, stored.RowVersion, Status = RouteRiskDataSaveStatus.Skipped };
                    if (item.IsRemoved)
                    {
                        s.RouteRisks.Remove(item.Id);
                        return new { item.Id, item.RowVersion, Status = RouteRiskDataSaveStatus.Removed };
                    }
                    var kept = new RouteRisk
                    {
                        Id = stored?.Id ?? s.NewRouteRiskId(), Lat = item.Lat, Long = item.Long, MasterId = item.MasterId,
                        Description = item.Description, RowVersion = (stored?.RowVersion ?? 0) + 1
                    };
                    s.RouteRisks[kept.Id] = kept;
                    return new { kept.Id, kept.RowVersion, Status = RouteRiskDataSaveStatus.Saved };
                }).Select(r => new Dictionary<string, object> { ["Id"] = r.Id, ["RowVersion"] = r.RowVersion, ["status"] = r.Status.ToString() }).ToList();
                return Json(Ok(results, results.Count == 1 ? "The route risk was " + results[0]["status"].ToString().ToLowerInvariant() + "." : null));
            }
        });

        g.MapGet("/api/routerisk/data", () => { lock (s) return Json(Ok(s.RouteRisks.Values.OrderBy(r => r.Id).ToList())); });

        g.MapPost("/api/routerisk/data/byids", async (HttpContext c) =>
        {
            var ids = await Read<List<long>>(c.Request) ?? new();
            lock (s) return Json(Ok(ids.Where(s.RouteRisks.ContainsKey).Select(id => s.RouteRisks[id]).ToList()));
        });

        // The risks of one feature (MasterId = RouteRiskFeatureId; 0 = any) inside the visible bounds.
        g.MapPost("/api/routerisk/data/search", async (HttpContext c) =>
        {
            var q = await Read<RouteRiskSearch>(c.Request) ?? new();
            double Num(string v) => double.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : double.NaN;
            lock (s)
                return Json(Ok(s.RouteRisks.Values.Where(r =>
                    (q.MasterId == 0 || r.MasterId == q.MasterId)
                    && (string.IsNullOrEmpty(q.Description) || (r.Description ?? "").Contains(q.Description, StringComparison.OrdinalIgnoreCase))
                    && Num(r.Lat) >= Math.Min(q.SouthWestLat, q.NortheastLat) && Num(r.Lat) <= Math.Max(q.SouthWestLat, q.NortheastLat)
                    && Num(r.Long) >= Math.Min(q.SouthWestLong, q.NortheastLong) && Num(r.Long) <= Math.Max(q.SouthWestLong, q.NortheastLong))
                    .OrderBy(r => r.Id).ToList()));
        });
    }

    // ------------------------------------------------------------------ auto-populate (/crash/{ApiRoute})

    static void MapAutoPopulate(RouteGroupBuilder g, ServerState s)
    {
        foreach (var api in s.Data.AutoPopulateApis)
        {
            g.MapPost("/" + api.ApiRoute.TrimStart('/'), async (HttpContext c) =>
            {
                var field = await Read<FieldValue>(c.Request);
                var key = (field?.Value ?? "").Trim();
                var hit = api.Values.FirstOrDefault(v => string.Equals(v.Key.Replace(" ", ""), key.Replace(" ", ""), StringComparison.OrdinalIgnoreCase)).Value;
                var form = s.Data.Fields.FirstOrDefault(f => f.Id == field?.FormFieldId)?.Form;
                var fields = (hit ?? new()).Select(kv => new { Id = s.Field(kv.Key, form)?.Id ?? s.Field(kv.Key)?.Id ?? 0, kv.Value, PropertyName = kv.Key }).ToList();
                return Json(Ok(new { AutoPopulatedFields = fields, AutoPopulationType = 1 },
                    hit == null ? $"Nothing is known for '{key}'." : null));
            });
        }
    }
}
