// This is a replacement of the app's web API server: a stand-in for the tests and the example
// program, not part of the app. It serves the API paths in-process over plain http on loopback.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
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
		private sealed class TokenInfo
		{
			public int Uuid;
			public DateTime Expiration;
		}

		/// <summary>An error answer: status 400 or 403 with body { "error": Code, "info": Message }.</summary>
		private sealed class ApiError : Exception
		{
			public readonly int Status;
			public readonly int Code;

			public ApiError(int status, int code, string info) : base(info)
			{
				Status = status;
				Code = code;
			}
		}

		private readonly object sync = new object();
		private readonly HttpListener listener;
		private readonly int port;
		private readonly string seedText;
		private readonly Thread thread;
		private bool disposed;

		private readonly List<JObject> users;
		private readonly List<JObject> albums;
		private readonly List<JObject> images;
		private readonly List<JObject> comments;
		private readonly List<JObject> bookmarks;
		private readonly List<JObject> analytics = new List<JObject>();
		private readonly Dictionary<string, TokenInfo> tokens = new Dictionary<string, TokenInfo>();
		private int nextUuid;
		private int nextBuid;

		public int Port
		{
			get { return port; }
		}

		public string Address
		{
			get { return "127.0.0.1:" + port; }
		}

		/// <summary>Each accepted analytics body, in arrival order.</summary>
		public List<JObject> Analytics
		{
			get { return analytics; }
		}

		public static ApiServer Start()
		{
			JObject seed = (JObject)ParseJson(LoadSeedText());
			Exception last = null;
			for (int attempt = 0; attempt < 5; attempt++)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();

				HttpListener listener = new HttpListener();
				listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
				try
				{
					listener.Start();
				}
				catch (Exception e)
				{
					last = e;
					listener.Close();
					continue;
				}
				return new ApiServer(listener, port, seed);
			}
			throw new InvalidOperationException("The replacement server could not listen on a loopback port", last);
		}

		private ApiServer(HttpListener listener, int port, JObject seed)
		{
			this.listener = listener;
			this.port = port;
			seedText = seed.ToString(Formatting.None);
			users = Table(seed, "users");
			albums = Table(seed, "albums");
			images = Table(seed, "images");
			comments = Table(seed, "comments");
			bookmarks = Table(seed, "bookmarks");
			foreach (JObject image in images)
			{
				// The seed may hold the image's json as an object; the API answers it as a string.
				if (image["json"] != null && image["json"].Type != JTokenType.String)
				{
					image["json"] = image["json"].ToString(Formatting.None);
				}
			}
			nextUuid = users.Select(delegate(JObject u) { return (int)u["uuid"]; }).DefaultIfEmpty(0).Max() + 1;
			nextBuid = bookmarks.Select(delegate(JObject b) { return (int)b["buid"]; }).DefaultIfEmpty(0).Max() + 1;

			thread = new Thread(Loop);
			thread.IsBackground = true;
			thread.Name = "ReplacementServer";
			thread.Start();
		}

		public void Dispose()
		{
			if (disposed)
			{
				return;
			}
			disposed = true;
			try
			{
				listener.Stop();
				listener.Close();
			}
			catch (ObjectDisposedException)
			{
			}
			thread.Join(2000);
		}

		/// <summary>Adds a token for the user; pass a past expiration to get an expired token.</summary>
		public string IssueToken(int uuid, DateTime expiration)
		{
			lock (sync)
			{
				byte[] bytes = new byte[16];
				RandomNumberGenerator.Fill(bytes);
				string token = Convert.ToHexString(bytes).ToLowerInvariant();
				TokenInfo info = new TokenInfo();
				info.Uuid = uuid;
				info.Expiration = expiration.Kind == DateTimeKind.Local ? expiration.ToUniversalTime() : expiration;
				tokens[token] = info;
				return token;
			}
		}

		// ---- plumbing ----

		private static string LoadSeedText()
		{
			Stream stream = typeof(ApiServer).Assembly.GetManifestResourceStream("ReplacementServer.seed.json");
			if (stream == null)
			{
				throw new InvalidOperationException("Embedded resource ReplacementServer.seed.json is missing");
			}
			using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
			{
				return reader.ReadToEnd();
			}
		}

		private static List<JObject> Table(JObject seed, string name)
		{
			JArray array = seed[name] as JArray;
			return array == null ? new List<JObject>() : array.Children<JObject>().ToList();
		}

		/// <summary>Strict parse that keeps date-like strings as strings.</summary>
		private static JToken ParseJson(string text)
		{
			using (JsonTextReader reader = new JsonTextReader(new StringReader(text)))
			{
				reader.DateParseHandling = DateParseHandling.None;
				JToken token = JToken.ReadFrom(reader);
				while (reader.Read())
				{
					// Content after the value makes the reader throw.
				}
				return token;
			}
		}

		private void Loop()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					if (disposed || !listener.IsListening)
					{
						return;
					}
					continue;
				}
				ThreadPool.QueueUserWorkItem(Serve, context);
			}
		}

		private void Serve(object state)
		{
			HttpListenerContext context = (HttpListenerContext)state;
			HttpListenerResponse response = context.Response;
			try
			{
				try
				{
					HttpListenerRequest request = context.Request;
					string[] parts = request.Url.AbsolutePath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
					for (int i = 0; i < parts.Length; i++)
					{
						parts[i] = Uri.UnescapeDataString(parts[i]);
					}
					string method = request.HttpMethod.ToUpperInvariant();
					if (parts.Length == 2 && parts[0] == "files" && method == "GET")
					{
						ServeFile(response, parts[1]);
						return;
					}
					string body = "";
					if (request.HasEntityBody)
					{
						Encoding encoding = request.ContentEncoding != null ? request.ContentEncoding : Encoding.UTF8;
						using (StreamReader reader = new StreamReader(request.InputStream, encoding))
						{
							body = reader.ReadToEnd();
						}
					}
					JToken answer;
					lock (sync)
					{
						answer = Route(method, parts, request.QueryString["token"], body);
					}
					if (answer == null)
					{
						Write(response, 404, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Not found"));
					}
					else
					{
						WriteJson(response, 200, answer);
					}
				}
				catch (ApiError e)
				{
					JObject error = new JObject();
					error["error"] = e.Code;
					error["info"] = e.Message;
					WriteJson(response, e.Status, error);
				}
				catch (Exception e)
				{
					Write(response, 500, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(e.ToString()));
				}
			}
			catch (Exception)
			{
				// The client went away while we answered.
			}
		}

		private static void WriteJson(HttpListenerResponse response, int status, JToken json)
		{
			Write(response, status, "application/json", Encoding.UTF8.GetBytes(json.ToString(Formatting.None)));
		}

		private static void Write(HttpListenerResponse response, int status, string contentType, byte[] data)
		{
			response.StatusCode = status;
			response.ContentType = contentType;
			response.ContentLength64 = data.Length;
			response.OutputStream.Write(data, 0, data.Length);
			response.Close();
		}

		private JToken Route(string method, string[] p, string token, string body)
		{
			int n = p.Length;
			string head = n > 0 ? p[0] : "";
			bool get = method == "GET";
			bool post = method == "POST";
			if (head == "artools" && n >= 3)
			{
				if (p[1] == "albums" && n == 3 && get)
				{
					return GetAlbum(p[2], token);
				}
				if (p[1] == "images" && n == 3 && get)
				{
					return GetImage(p[2], token);
				}
				if (p[1] == "images" && n == 4 && p[3] == "comments")
				{
					if (get)
					{
						return GetComments(p[2]);
					}
					if (post)
					{
						return PostComment(p[2], token, body);
					}
				}
				if (p[1] == "matches" && n == 3 && get)
				{
					return GetMatches(p[2]);
				}
			}
			else if (head == "analytics" && n == 1 && post)
			{
				return PostAnalytics(body);
			}
			else if (head == "users" && n == 2 && post)
			{
				if (p[1] == "signin")
				{
					return SignIn(body);
				}
				if (p[1] == "signup")
				{
					return SignUp(body);
				}
				if (p[1] == "reset")
				{
					return Reset(body);
				}
			}
			else if (head == "bookmarks")
			{
				if (n == 1 && get)
				{
					return GetBookmarks(token);
				}
				if (n == 1 && post)
				{
					return PostBookmark(token, body);
				}
				if (n == 2 && method == "DELETE")
				{
					return DeleteBookmark(token, p[1]);
				}
			}
			return null;
		}

		// ---- helpers ----

		private static ApiError Invalid()
		{
			return new ApiError(400, 100, "Invalid parameters");
		}

		private static JObject BodyObject(string body)
		{
			JObject result;
			try
			{
				result = ParseJson(body) as JObject;
			}
			catch (JsonException)
			{
				result = null;
			}
			if (result == null)
			{
				throw Invalid();
			}
			return result;
		}

		private static bool Is(JToken token, JTokenType type)
		{
			return token != null && token.Type == type;
		}

		private static string Str(JObject o, string key)
		{
			JToken token = o[key];
			return Is(token, JTokenType.String) ? (string)token : null;
		}

		private static JObject Find(List<JObject> table, string key, int id)
		{
			foreach (JObject row in table)
			{
				if ((int)row[key] == id)
				{
					return row;
				}
			}
			return null;
		}

		private static JObject Find(List<JObject> table, string key, string idText)
		{
			int id;
			if (!int.TryParse(idText, NumberStyles.None, CultureInfo.InvariantCulture, out id))
			{
				return null;
			}
			return Find(table, key, id);
		}

		private static JObject Pick(JObject source, params string[] keys)
		{
			JObject result = new JObject();
			foreach (string key in keys)
			{
				result[key] = source[key] == null ? JValue.CreateNull() : source[key].DeepClone();
			}
			return result;
		}

		private static string Now()
		{
			return DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
		}

		/// <summary>The token's user, or -1 when the token is unknown or expired.</summary>
		private int TokenUser(string token)
		{
			TokenInfo info;
			if (string.IsNullOrEmpty(token) || !tokens.TryGetValue(token, out info) || info.Expiration <= DateTime.UtcNow)
			{
				return -1;
			}
			return info.Uuid;
		}

		/// <summary>-1 when no token is given; 403 with the code when one is given but not valid.</summary>
		private int OptionalUser(string token, int code)
		{
			if (string.IsNullOrEmpty(token))
			{
				return -1;
			}
			int uuid = TokenUser(token);
			if (uuid < 0)
			{
				throw new ApiError(403, code, "Token expired");
			}
			return uuid;
		}

		private int RequiredUser(string token)
		{
			int uuid = TokenUser(token);
			if (uuid < 0)
			{
				throw new ApiError(403, 105, "Token expired");
			}
			return uuid;
		}

		private static JObject PublicAlbum(JObject album)
		{
			return Pick(album, "auid", "name", "uuid", "created", "thumb", "public");
		}

		private static JObject PublicImage(JObject image)
		{
			return Pick(image, "iuid", "name", "json", "src", "vuid", "auid");
		}

		// ---- endpoints ----

		private JToken GetAlbum(string id, string token)
		{
			JObject album = Find(albums, "auid", id);
			if (album == null)
			{
				throw new ApiError(400, 230, "Album not found");
			}
			int uuid = OptionalUser(token, 231);
			if (uuid >= 0 && (int)album["uuid"] == uuid)
			{
				return Pick(album, "auid", "name", "uuid", "created", "thumb", "public", "usage", "draft");
			}
			return PublicAlbum(album);
		}

		private JToken GetImage(string id, string token)
		{
			JObject image = Find(images, "iuid", id);
			if (image == null)
			{
				throw new ApiError(400, 202, "Image not found");
			}
			int uuid = OptionalUser(token, 201);
			JObject album = Find(albums, "auid", (int)image["auid"]);
			if (uuid >= 0 && album != null && (int)album["uuid"] == uuid)
			{
				return Pick(image, "iuid", "name", "json", "src", "vuid", "auid", "usage", "allowance", "marked", "published");
			}
			return PublicImage(image);
		}

		private JToken GetMatches(string vuid)
		{
			JArray result = new JArray();
			foreach (JObject image in images.OrderBy(delegate(JObject i) { return (int)i["iuid"]; }))
			{
				JObject album = Find(albums, "auid", (int)image["auid"]);
				if ((string)image["vuid"] == vuid && album != null)
				{
					JObject match = new JObject();
					match["album"] = PublicAlbum(album);
					match["image"] = PublicImage(image);
					result.Add(match);
				}
			}
			if (result.Count == 0)
			{
				throw new ApiError(400, 106, "No image matches this target");
			}
			return result;
		}

		private JToken PostAnalytics(string body)
		{
			JObject root;
			try
			{
				root = ParseJson(body) as JObject;
			}
			catch (JsonException)
			{
				root = null;
			}
			bool ok = root != null;
			JObject device = ok ? root["device"] as JObject : null;
			ok = device != null && Is(device["uuid"], JTokenType.String) && Is(device["model"], JTokenType.String);
			JArray sharings = ok ? root["sharings"] as JArray : null;
			ok = sharings != null;
			if (ok)
			{
				foreach (JToken item in sharings)
				{
					JObject sharing = item as JObject;
					if (sharing == null || !Is(sharing["iuid"], JTokenType.Integer) || !Is(sharing["platform"], JTokenType.Integer)
						|| !Is(sharing["content_type"], JTokenType.Integer) || !Is(sharing["shared_at"], JTokenType.String))
					{
						ok = false;
					}
				}
			}
			if (!ok)
			{
				throw new ApiError(400, 100, "Invalid analytics");
			}
			analytics.Add(root);
			return new JObject();
		}

		private JToken SignIn(string body)
		{
			JObject o = BodyObject(body);
			string name = Str(o, "name");
			string pwd = Str(o, "pwd");
			if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(pwd))
			{
				throw Invalid();
			}
			JObject user = users.FirstOrDefault(delegate(JObject u) { return (string)u["name"] == name; });
			if (user == null)
			{
				throw new ApiError(400, 102, "User not found");
			}
			if ((string)user["password"] != pwd)
			{
				throw new ApiError(400, 101, "Wrong username or password");
			}
			DateTime expiration = DateTime.UtcNow.AddDays(30);
			JObject result = new JObject();
			result["token"] = IssueToken((int)user["uuid"], expiration);
			result["uuid"] = user["uuid"].DeepClone();
			result["name"] = user["name"].DeepClone();
			result["email"] = user["email"].DeepClone();
			result["expiration"] = expiration.ToString("o", CultureInfo.InvariantCulture);
			return result;
		}

		private JToken SignUp(string body)
		{
			JObject o = BodyObject(body);
			string name = Str(o, "name");
			string email = Str(o, "email");
			string pwd = Str(o, "pwd");
			if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(pwd) || email.IndexOf('@') < 1)
			{
				throw Invalid();
			}
			if (users.Any(delegate(JObject u) { return (string)u["name"] == name; }))
			{
				throw new ApiError(400, 103, "Username already taken");
			}
			JObject user = new JObject();
			user["uuid"] = nextUuid++;
			user["name"] = name;
			user["email"] = email;
			user["password"] = pwd;
			users.Add(user);
			return Pick(user, "uuid", "name", "email");
		}

		private JToken Reset(string body)
		{
			string email = Str(BodyObject(body), "email");
			if (string.IsNullOrEmpty(email))
			{
				throw Invalid();
			}
			if (!users.Any(delegate(JObject u) { return string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase); }))
			{
				throw new ApiError(400, 104, "E-mail address not found");
			}
			return new JObject();
		}

		private JObject BookmarkShape(JObject bookmark)
		{
			JObject image = Find(images, "iuid", (int)bookmark["iuid"]);
			JObject result = Pick(bookmark, "buid", "iuid");
			result["name"] = image == null ? "" : (string)image["name"];
			result["thumb"] = image == null ? "" : (string)image["src"];
			result["created"] = bookmark["created"].DeepClone();
			return result;
		}

		private JToken GetBookmarks(string token)
		{
			int uuid = RequiredUser(token);
			JArray result = new JArray();
			foreach (JObject bookmark in bookmarks.OrderBy(delegate(JObject b) { return (int)b["buid"]; }))
			{
				if ((int)bookmark["uuid"] == uuid)
				{
					result.Add(BookmarkShape(bookmark));
				}
			}
			return result;
		}

		private JToken PostBookmark(string token, string body)
		{
			int uuid = RequiredUser(token);
			JToken iuidToken = BodyObject(body)["iuid"];
			if (!Is(iuidToken, JTokenType.Integer))
			{
				throw Invalid();
			}
			int iuid = (int)iuidToken;
			if (Find(images, "iuid", iuid) == null)
			{
				throw new ApiError(400, 106, "Image not found");
			}
			if (bookmarks.Any(delegate(JObject b) { return (int)b["uuid"] == uuid && (int)b["iuid"] == iuid; }))
			{
				throw new ApiError(400, 107, "Already bookmarked");
			}
			JObject bookmark = new JObject();
			bookmark["buid"] = nextBuid++;
			bookmark["uuid"] = uuid;
			bookmark["iuid"] = iuid;
			bookmark["created"] = Now();
			bookmarks.Add(bookmark);
			return BookmarkShape(bookmark);
		}

		private JToken DeleteBookmark(string token, string id)
		{
			int uuid = RequiredUser(token);
			JObject bookmark = Find(bookmarks, "buid", id);
			if (bookmark == null || (int)bookmark["uuid"] != uuid)
			{
				throw new ApiError(400, 106, "Bookmark not found");
			}
			bookmarks.Remove(bookmark);
			return new JObject();
		}

		private JToken GetComments(string id)
		{
			JObject image = Find(images, "iuid", id);
			if (image == null)
			{
				throw new ApiError(400, 106, "Image not found");
			}
			int iuid = (int)image["iuid"];
			JArray result = new JArray();
			IEnumerable<JObject> ordered = comments
				.Where(delegate(JObject c) { return (int)c["iuid"] == iuid; })
				.OrderBy(delegate(JObject c) { return DateTimeOffset.Parse((string)c["date"], CultureInfo.InvariantCulture); });
			foreach (JObject comment in ordered)
			{
				result.Add(Pick(comment, "content", "date"));
			}
			return result;
		}

		private JToken PostComment(string id, string token, string body)
		{
			int uuid = RequiredUser(token);
			string content = Str(BodyObject(body), "content");
			if (string.IsNullOrEmpty(content) || content.Trim().Length == 0)
			{
				throw Invalid();
			}
			JObject image = Find(images, "iuid", id);
			if (image == null)
			{
				throw new ApiError(400, 106, "Image not found");
			}
			JObject comment = new JObject();
			comment["iuid"] = image["iuid"].DeepClone();
			comment["content"] = content;
			comment["date"] = Now();
			comment["uuid"] = uuid;
			comments.Add(comment);
			return Pick(comment, "content", "date");
		}
	}
}
