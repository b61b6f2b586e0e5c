/*
 * Fetches one image by id and maps the JSON reply to image data, with the same status handling as
 * the album request. A 200 parses the body, a 400 or 403 reads the server's error code and info
 * text, a transport error copies the request's error, and any other code throws. A usage key in
 * the reply switches to PrivateImageData, which adds usage, allowance, marked and published
 * values.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvalin.WebApi
{
	public sealed class GetImage : WebRequest
	{
		public enum ErrorCode
		{
			None               = 0,
			TokenExpired       = 201,
			Unknown            = 202,
		}

		/// <summary>
		/// Holds the error number from a 400 or 403 body and stays None otherwise.
		/// </summary>
		public ErrorCode Error { get; private set; }
		public PublicImageData ImageData { get; private set; }

		public GetImage(int iuid) : base(UnityWebRequest.Get("https://api.arservice.example/artools/images/"+iuid))
		{
		}

		public GetImage(int iuid, string token) : base(UnityWebRequest.Get("https://api.arservice.example/artools/images/"+iuid), "token="+token)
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
					if (token["usage"] == null) // Public image
					{
						ImageData = new PublicImageData
						{
							iuid = token["iuid"].Value<int>(),
							name = token["name"].Value<string>(),
							json = token["json"].Value<string>(),
							src = token["src"].Value<string>(),
							vuid = token["vuid"].Value<string>(),
							auid = token["auid"].Value<int>(),
						};
					}
					else
					{
						// Unlike the album reply, usage is read here along with allowance and
						// marked as integers, while published must convert to a bool.
						ImageData = new PrivateImageData
						{
							iuid = token["iuid"].Value<int>(),
							name = token["name"].Value<string>(),
							json = token["json"].Value<string>(),
							src = token["src"].Value<string>(),
							vuid = token["vuid"].Value<string>(),
							auid = token["auid"].Value<int>(),
							usage = token["usage"].Value<int>(),
							allowance = token["allowance"].Value<int>(),
							marked = token["marked"].Value<int>(),
							published = token["published"].Value<bool>(),
						};
					}

					// Reached only when all reads succeed, so any failure goes to the catch and
					// leaves Complete unset.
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
					// ToObject maps the numeric error field onto ErrorCode.
					Error = jtok["error"].ToObject<ErrorCode>();
					ErrorString = jtok["info"].Value<string>();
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
