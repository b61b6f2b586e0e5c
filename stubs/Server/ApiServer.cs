// This is a replacement of the app's web API server: a stand-in for the tests and the example
// program, not part of the app. It serves the API paths in-process over plain http on loopback.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ReplacementServer
{
	/// <summary>
	/// In-memory API server loaded from the embedded seed; every Start gets a fresh state.
	/// Listener, state and the JSON endpoints live here; /files is in ApiServer.Files.cs.
	/// </summary>
	public sealed partial class ApiServer : IDisposable
	{
		/// <summary>An error answer: status 400 or 403 with body { "error": Code, "info": Message }.</summary>
		private sealed class ApiError : Exception
		{
			public readonly int Status, Code;

			public ApiError(int status, int code, string info) : base(info)
			{
				Status = status;
				Code = code;
			}
		}

		private const string Invalid = "Invalid parameters";
		// The fields anyone sees first, then those only the owner sees.
		private static readonly string[] AlbumKeys = { "auid", "name", "uuid", "created", "thumb", "public", "usage", "draft" };
		private static readonly string[] ImageKeys = { "iuid", "name", "json", "src", "vuid", "auid", "usage", "allowance", "marked", "published" };
		private static readonly string[] CommentKeys = { "content", "date" };
		private readonly HttpListener listener = new HttpListener();
		private readonly string seedText;
		private readonly JArray users, albums, images, comments, bookmarks;
		private readonly Dictionary<string, Tuple<int, DateTime>> tokens = new Dictionary<string, Tuple<int, DateTime>>();
		private int nextUuid, nextBuid;

		public int Port { get; }

		public string Address
		{
			get { return "127.0.0.1:" + Port; }
		}

		/// <summary>Each accepted analytics body, in arrival order.</summary>
		public List<JObject> Analytics { get; } = new List<JObject>();

		public static ApiServer Start()
		{
			return new ApiServer();
		}

		private ApiServer()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			JObject seed = Parse(new StreamReader(typeof(ApiServer).Assembly.GetManifestResourceStream("ReplacementServer.seed.json")).ReadToEnd());
			seedText = seed.ToString(Formatting.None);
			users = (JArray)seed["users"];
			albums = (JArray)seed["albums"];
			images = (JArray)seed["images"];
			comments = (JArray)seed["comments"];
			bookmarks = (JArray)seed["bookmarks"];
			// The seed may hold an image's json as an object; the API answers it as a string.
			foreach (JToken image in images.Where(delegate(JToken i) { return i["json"] != null && i["json"].Type != JTokenType.String; }))
			{
				image["json"] = image["json"].ToString(Formatting.None);
			}
			nextUuid = users.Select(delegate(JToken u) { return (int)u["uuid"]; }).DefaultIfEmpty(0).Max() + 1;
			nextBuid = bookmarks.Select(delegate(JToken b) { return (int)b["buid"]; }).DefaultIfEmpty(0).Max() + 1;
			listener.Prefixes.Add("http://" + Address + "/");
			listener.Start();
			new Thread(Loop) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			listener.Close();
		}

		/// <summary>Adds a token for the user; pass a past expiration to get an expired token.</summary>
		public string IssueToken(int uuid, DateTime expiration)
		{
			lock (tokens)
			{
				string token = Guid.NewGuid().ToString("N");
				tokens[token] = Tuple.Create(uuid, expiration.Kind == DateTimeKind.Local ? expiration.ToUniversalTime() : expiration);
				return token;
			}
		}

		private void Loop()
		{
			while (listener.IsListening)
			{
				try
				{
					ThreadPool.QueueUserWorkItem(Serve, listener.GetContext(), false);
				}
				catch (Exception)
				{
				}
			}
		}

		private void Serve(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			int status = 404;
			string text = "Not found";
			try
			{
				// Routes on the escaped segments (no served name has escapes) with the argument's one as "*".
				string[] p = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
				int a = p.Length > 0 && p[0] == "artools" ? 2 : 1;
				string arg = p.Length > a ? Uri.UnescapeDataString(p[a]) : null;
				if (arg != null && p[0] != "users")
				{
					p[a] = "*";
				}
				string route = request.HttpMethod.ToUpperInvariant() + " " + string.Join("/", p);
				if (route == "GET files/*")
				{
					ServeFile(context.Response, arg);
					return;
				}
				JObject body = Parse(new StreamReader(request.InputStream, request.ContentEncoding).ReadToEnd());
				JToken answer;
				lock (tokens)
				{
					answer = Route(route, arg, request.QueryString["token"], body);
				}
				if (answer != null)
				{
					status = 200;
					text = answer.ToString(Formatting.None);
				}
			}
			catch (ApiError e)
			{
				status = e.Status;
				text = JsonConvert.SerializeObject(new { error = e.Code, info = e.Message });
			}
			catch (Exception e)
			{
				status = 500;
				text = e.ToString();
			}
			try
			{
				Write(context.Response, status, status < 404 ? "application/json" : "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));
			}
			catch (Exception)
			{
				// The client went away while we answered.
			}
		}

		private static void Write(HttpListenerResponse response, int status, string contentType, byte[] data)
		{
			response.StatusCode = status;
			response.ContentType = contentType;
			response.Close(data, true);
		}

		/// <summary>The answer, or null when the route is not served.</summary>
		private JToken Route(string route, string arg, string token, JObject o)
		{
			int uuid, id = int.TryParse(arg, NumberStyles.None, CultureInfo.InvariantCulture, out id) ? id : -1;
			JToken album, image = Find(images, "iuid", id);
			string name = Str(o, "name"), email = Str(o, "email"), pwd = Str(o, "pwd");
			JToken user = users.FirstOrDefault(delegate(JToken u) { return (string)u["name"] == name; });
			switch (route)
			{
				case "GET artools/albums/*":
					album = Find(albums, "auid", id);
					Check(album != null, 230, "Album not found");
					uuid = User(token, 231, true);
					return Pick(album, AlbumKeys.Take(uuid >= 0 && (int)album["uuid"] == uuid ? 8 : 6));
				case "GET artools/images/*":
					Check(image != null, 202, "Image not found");
					uuid = User(token, 201, true);
					album = Find(albums, "auid", (int)image["auid"]);
					return Pick(image, ImageKeys.Take(uuid >= 0 && album != null && (int)album["uuid"] == uuid ? 10 : 6));
				case "GET artools/images/*/comments":
					Check(image != null, 106, "Image not found");
					return new JArray(comments.Where(delegate(JToken c) { return (int)c["iuid"] == id; })
						.OrderBy(delegate(JToken c) { return DateTimeOffset.Parse((string)c["date"], CultureInfo.InvariantCulture); })
						.Select(delegate(JToken c) { return Pick(c, CommentKeys); }));
				case "POST artools/images/*/comments":
					uuid = User(token, 105, false);
					string content = Str(o, "content");
					Check(!string.IsNullOrWhiteSpace(content), 100, Invalid);
					Check(image != null, 106, "Image not found");
					comments.Add(JObject.FromObject(new { iuid = id, content, date = Iso(DateTime.UtcNow), uuid }));
					return Pick(comments.Last, CommentKeys);
				case "GET artools/matches/*":
					JArray matches = new JArray();
					foreach (JToken match in images.OrderBy(delegate(JToken i) { return (int)i["iuid"]; }))
					{
						album = Find(albums, "auid", (int)match["auid"]);
						if ((string)match["vuid"] == arg && album != null)
						{
							matches.Add(JObject.FromObject(new { album = Pick(album, AlbumKeys.Take(6)), image = Pick(match, ImageKeys.Take(6)) }));
						}
					}
					Check(matches.Count > 0, 106, "No image matches this target");
					return matches;
				case "POST analytics":
					JToken device = Get(o, "device", JTokenType.Object), sharings = Get(o, "sharings", JTokenType.Array);
					Check(Str(device, "uuid") != null && Str(device, "model") != null && sharings != null && sharings.All(delegate(JToken s)
					{
						return Get(s, "iuid", JTokenType.Integer) != null && Get(s, "platform", JTokenType.Integer) != null
							&& Get(s, "content_type", JTokenType.Integer) != null && Str(s, "shared_at") != null;
					}), 100, "Invalid analytics");
					Analytics.Add(o);
					return new JObject();
				case "POST users/signin":
					Check(!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(pwd), 100, Invalid);
					Check(user != null, 102, "User not found");
					Check((string)user["password"] == pwd, 101, "Wrong username or password");
					DateTime expiration = DateTime.UtcNow.AddDays(30);
					return JObject.FromObject(new
					{
						token = IssueToken((int)user["uuid"], expiration), uuid = user["uuid"], name, email = user["email"], expiration = Iso(expiration)
					});
				case "POST users/signup":
					Check(!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(pwd) && email != null && email.IndexOf('@') > 0, 100, Invalid);
					Check(user == null, 103, "Username already taken");
					users.Add(JObject.FromObject(new { uuid = nextUuid++, name, email, password = pwd }));
					return Pick(users.Last, new[] { "uuid", "name", "email" });
				case "POST users/reset":
					Check(!string.IsNullOrEmpty(email), 100, Invalid);
					Check(users.Any(delegate(JToken u) { return string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase); }), 104, "E-mail address not found");
					return new JObject();
				case "GET bookmarks":
					uuid = User(token, 105, false);
					return new JArray(bookmarks.Where(delegate(JToken b) { return (int)b["uuid"] == uuid; })
						.OrderBy(delegate(JToken b) { return (int)b["buid"]; }).Select(BookmarkShape));
				case "POST bookmarks":
					uuid = User(token, 105, false);
					JToken iuid = Get(o, "iuid", JTokenType.Integer);
					Check(iuid != null, 100, Invalid);
					id = (int)iuid;
					Check(Find(images, "iuid", id) != null, 106, "Image not found");
					Check(!bookmarks.Any(delegate(JToken b) { return (int)b["uuid"] == uuid && (int)b["iuid"] == id; }), 107, "Already bookmarked");
					bookmarks.Add(JObject.FromObject(new { buid = nextBuid++, uuid, iuid = id, created = Iso(DateTime.UtcNow) }));
					return BookmarkShape(bookmarks.Last);
				case "DELETE bookmarks/*":
					uuid = User(token, 105, false);
					Check(bookmarks.Remove(Find(bookmarks.Where(delegate(JToken b) { return (int)b["uuid"] == uuid; }), "buid", id)), 106, "Bookmark not found");
					return new JObject();
			}
			return null;
		}

		private JObject BookmarkShape(JToken b)
		{
			JToken image = Find(images, "iuid", (int)b["iuid"]);
			JToken name = image == null ? "" : image["name"];
			return JObject.FromObject(new { buid = b["buid"], iuid = b["iuid"], name });
		}

		/// <summary>The token's user; -1 when optional and not given; 403 with the code when unknown or expired.</summary>
		private int User(string token, int code, bool optional)
		{
			Tuple<int, DateTime> info = null;
			if (optional && string.IsNullOrEmpty(token))
			{
				return -1;
			}
			Check(token != null && tokens.TryGetValue(token, out info) && info.Item2 > DateTime.UtcNow && info.Item1 >= 0, code, "Token expired", 403);
			return info.Item1;
		}

		/// <summary>The JSON object in the text, date-like strings kept as strings; null when there is no valid one.</summary>
		private static JObject Parse(string text)
		{
			try
			{
				return JsonConvert.DeserializeObject<JToken>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) as JObject;
			}
			catch (JsonException)
			{
				return null;
			}
		}

		/// <summary>The object's value at the key when it has the type, else null.</summary>
		private static JToken Get(JToken o, string key, JTokenType type)
		{
			JToken value = o is JObject ? o[key] : null;
			return value != null && value.Type == type ? value : null;
		}

		private static string Str(JToken o, string key)
		{
			return (string)Get(o, key, JTokenType.String);
		}

		private static void Check(bool condition, int code, string info, int status = 400)
		{
			if (!condition)
			{
				throw new ApiError(status, code, info);
			}
		}

		private static JToken Find(IEnumerable<JToken> table, string key, int id)
		{
			return table.FirstOrDefault(delegate(JToken row) { return (int)row[key] == id; });
		}

		private static JObject Pick(JToken source, IEnumerable<string> keys)
		{
			return new JObject(keys.Select(delegate(string key) { return new JProperty(key, source[key]); }));
		}

		private static string Iso(DateTime time)
		{
			return time.ToString("o", CultureInfo.InvariantCulture);
		}
	}
}
