// This is a replacement of the app's web API server: a stand-in for the tests and the example
// program, not part of the app. This part serves GET /files/{name} and makes blank PNGs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ReplacementServer
{
	public sealed partial class ApiServer
	{
		private const string FilesPrefix = "https://files.arservice.example/files/";
		private const string MissingFile = "missing.wav";
		private const int MaxPngSide = 4096;

		private static readonly Regex SizedPng = new Regex("^.*-([0-9]{1,5})x([0-9]{1,5})\\.png$", RegexOptions.IgnoreCase);
		private static readonly uint[] CrcTable = MakeCrcTable();

		/// <summary>File names that some URL in the seed data points to (read-only after Start).</summary>
		private readonly HashSet<string> seedFiles = new HashSet<string>();

		private void CollectSeedFiles()
		{
			foreach (JObject album in albums)
			{
				AddSeedFile(album["thumb"]);
			}
			foreach (JObject image in images)
			{
				AddSeedFile(image["src"]);
				JToken content;
				try
				{
					content = ParseJson((string)image["json"]);
				}
				catch (JsonException)
				{
					continue;
				}
				JContainer container = content as JContainer;
				if (container == null)
				{
					continue;
				}
				foreach (JToken value in container.DescendantsAndSelf())
				{
					AddSeedFile(value);
				}
			}
			seedFiles.Remove(MissingFile);
		}

		private void AddSeedFile(JToken value)
		{
			if (value == null || value.Type != JTokenType.String)
			{
				return;
			}
			string url = (string)value;
			if (url.StartsWith(FilesPrefix, StringComparison.Ordinal))
			{
				string name = url.Substring(FilesPrefix.Length);
				int query = name.IndexOf('?');
				seedFiles.Add(Uri.UnescapeDataString(query >= 0 ? name.Substring(0, query) : name));
			}
		}

		private void ServeFile(HttpListenerResponse response, string name)
		{
			bool png = name.EndsWith(".png", StringComparison.OrdinalIgnoreCase);
			byte[] data = null;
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
			else
			{
				Match match = SizedPng.Match(name);
				int width = match.Success ? int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
				int height = match.Success ? int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) : 0;
				if (width >= 1 && height >= 1 && width <= MaxPngSide && height <= MaxPngSide)
				{
					data = MakePng(width, height);
				}
				else if (seedFiles.Contains(name))
				{
					data = png ? MakePng(64, 64) : new byte[16];
				}
			}
			if (data == null)
			{
				throw new ApiError(400, 106, "File not found");
			}
			Write(response, 200, png ? "image/png" : "application/octet-stream", data);
		}

		/// <summary>An opaque white 8-bit RGBA PNG: IHDR, one zlib IDAT, IEND.</summary>
		private static byte[] MakePng(int width, int height)
		{
			MemoryStream pixels = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
			{
				byte[] row = new byte[1 + width * 4];
				for (int i = 1; i < row.Length; i++)
				{
					row[i] = 0xFF; // row[0] = 0 is filter type "none"
				}
				for (int y = 0; y < height; y++)
				{
					zlib.Write(row, 0, row.Length);
				}
			}
			byte[] header = new byte[13];
			PutInt(header, 0, (uint)width);
			PutInt(header, 4, (uint)height);
			header[8] = 8; // bit depth
			header[9] = 6; // colour type RGBA; compression, filter and interlace stay 0

			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", pixels.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void WriteChunk(Stream output, string type, byte[] data)
		{
			byte[] head = new byte[8];
			PutInt(head, 0, (uint)data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			output.Write(head, 0, 8);
			output.Write(data, 0, data.Length);
			uint crc = Crc(head, 4, 4, 0xFFFFFFFFu);
			crc = Crc(data, 0, data.Length, crc) ^ 0xFFFFFFFFu;
			byte[] tail = new byte[4];
			PutInt(tail, 0, crc);
			output.Write(tail, 0, 4);
		}

		private static void PutInt(byte[] buffer, int offset, uint value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		private static uint Crc(byte[] data, int offset, int count, uint crc)
		{
			for (int i = offset; i < offset + count; i++)
			{
				crc = CrcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			}
			return crc;
		}

		private static uint[] MakeCrcTable()
		{
			uint[] table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				}
				table[n] = c;
			}
			return table;
		}
	}
}
