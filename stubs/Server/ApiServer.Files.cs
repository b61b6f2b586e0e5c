// This is a replacement of the app's web API server: a stand-in for the tests and the example
// program, not part of the app. This part serves GET /files/{name}.
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

using UnityEngine;

namespace ReplacementServer
{
	public sealed partial class ApiServer
	{
		private static readonly Regex SizedPng = new Regex("-([0-9]{1,4})x([0-9]{1,4})\\.png$");

		/// <summary>
		/// A file shipped in stubs/Server/files, else a blank placeholder of a file the seed names (a PNG of
		/// the size its name gives).
		/// </summary>
		private void ServeFile(HttpListenerResponse response, string name)
		{
			bool png = name.EndsWith(".png");
			byte[] data = null;
			Match size = SizedPng.Match(name);
			Stream stream = typeof(ApiServer).Assembly.GetManifestResourceStream("ReplacementServer.files." + name);
			if (stream != null)
			{
				using (stream)
				{
					MemoryStream copy = new MemoryStream();
					stream.CopyTo(copy);
					data = copy.ToArray();
				}
			}
			else if (seedText.Contains("/files/" + name + "\""))
			{
				data = !png ? new byte[16] : size.Success ? Texture2D.BlankPng(int.Parse(size.Groups[1].Value, CultureInfo.InvariantCulture), int.Parse(size.Groups[2].Value, CultureInfo.InvariantCulture)) : Texture2D.BlankPng(64, 64);
			}
			if (data == null)
			{
				throw new ApiError(400, 106, "File not found");
			}
			Write(response, 200, png ? "image/png" : "application/octet-stream", data);
		}
	}
}
