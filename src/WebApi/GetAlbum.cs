/*
 * Fetches one album by id and turns the JSON reply into album data, switching to a private shape
 * when the reply has a usage key. A constructor builds the GET request, with or without a token
 * string for the base. OnComplete reads the finished response: a 200 fills AlbumData, a 400 or 403
 * fills Error and ErrorString, a transport error copies the request's error text, and any other
 * code throws.
 */
using System;
using Ixvalin.WebApi;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json.Linq;

namespace Ixvalin.WebApi
{
	public sealed class GetAlbum : WebRequest
	{
		public enum ErrorCode
		{
			None               = 0,
			NotFound           = 230,
			Unknown            = 231,
		}

		/// <summary>
		/// Set only from a 400 or 403 body, so it stays None after a successful read.
		/// </summary>
		public ErrorCode Error { get; private set; }
		public PublicAlbumData AlbumData { get; private set; }

		public GetAlbum(int auid) : base(UnityWebRequest.Get("https://api.arservice.example/artools/albums/"+auid))
		{
		}

		public GetAlbum(int auid, string token) : base(UnityWebRequest.Get("https://api.arservice.example/artools/albums/"+auid), "token="+token)
		{
		}

		protected override void OnComplete()
		{
			if (request.responseCode == 200)
			{
				Debug.Log(request.downloadHandler.text);
				try
				{
					var token = JToken.Parse(request.downloadHandler.text);
					// A usage key, whatever its value, selects PrivateAlbumData, which must derive
					// from PublicAlbumData to fit the property; usage itself is not stored for
					// albums.
					if (token["usage"] == null) // Public album
					{
						AlbumData = new PublicAlbumData()
						{
							auid = token["auid"].Value<int>(),
							name = token["name"].Value<string>(), 
							uuid = token["uuid"].Value<int>(),
							created = DateTime.Parse(token["created"].Value<string>()), 
							thumb = token["thumb"].Value<string>(), 
							@public = token["public"].Value<int>(),
						};
					}
					else
					{
						AlbumData = new PrivateAlbumData()
						{
							auid = token["auid"].Value<int>(),
							name = token["name"].Value<string>(), 
							uuid = token["uuid"].Value<int>(),
							created = DateTime.Parse(token["created"].Value<string>()), 
							thumb = token["thumb"].Value<string>(), 
							@public = token["public"].Value<int>(),
							draft = token["draft"].Value<int>(),
						};
					}
					// Set only after every field has been read, so a missing or malformed field
					// drops into the catch and leaves Complete unset with ErrorString "Invalid
					// response".
					Complete = true;
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Debug.LogError(request.downloadHandler.text);
					this.ErrorString = "Invalid response";
				}
			}
			else if (request.responseCode == 400 || request.responseCode == 403) // Bad Request | Forbidden
			{
				try
				{
					var jtok = JToken.Parse(request.downloadHandler.text);
					Error = jtok["error"].ToObject<ErrorCode>();
					ErrorString = jtok["info"].Value<string>();
					// A rejected request still counts as complete, so callers tell it apart from
					// success by Error and ErrorString.
					Complete = true;
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Debug.LogError(request.downloadHandler.text);
					this.ErrorString = "Invalid response";
				}
			}
			else if (request.isError)
			{
				this.ErrorString = request.error;
			}
			else
			{
				throw new NotImplementedException("Invalid status code: " + request.responseCode);
			}
		}
	}
}
