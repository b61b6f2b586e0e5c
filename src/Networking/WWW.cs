/*
 * Runs one HTTP GET as coroutine steps. The first MoveNext either reads a cached copy from disk
 * and ends at once, or sends a UnityWebRequest and exposes its AsyncOperation through Current for
 * the coroutine to wait on. The next MoveNext turns the finished request into bytes or an error
 * string, and with caching on writes the bytes to the cache file, named by the URL's SHA-1 in hex.
 * texture and audioClip decode the bytes only when read. Dispose frees the request, which stays
 * null after a cache hit.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using UnityEngine;
using UnityEngine.Networking;

namespace Ixvalin.Networking.Policy
{
    /// <summary>
    /// A download yielded from a coroutine. With the cache policy on, a URL already downloaded is served
    /// from its file under the app's cache folder, and what is downloaded is stored there.
    /// </summary>
    public sealed class WWW : IEnumerator, IDisposable
    {
        private readonly string _url;
        private readonly bool _cache;
        private UnityWebRequest _request;
        private AsyncOperation _operation;
        private byte[] _bytes;
        private Texture2D _texture;

        public WWW(string url, bool cache)
        {
            _url = url;
            _cache = cache;
        }

        public string error { get; private set; }

        public byte[] bytes
        {
            get { return _bytes; }
        }

        public Texture2D texture
        {
            get
            {
                if (_texture == null && _bytes != null)
                {
                    // The 2x2 size is only a placeholder: LoadImage resizes the texture to the
                    // image's own size, and the result is kept for later reads.
                    _texture = new Texture2D(2, 2);
                    _texture.LoadImage(_bytes);
                }
                return _texture;
            }
        }

        /// <summary>The downloaded WAV file as a clip, or null when it is none.</summary>
        public AudioClip audioClip
        {
            get
            {
                // 44 bytes is the size of a minimal RIFF/WAVE header, and offset 8 holds the RIFF
                // form type.
                if (_bytes == null || _bytes.Length < 44 || Encoding.ASCII.GetString(_bytes, 8, 4) != "WAVE")
                {
                    return null;
                }
                // The format fields are read at fixed offsets, which assumes the fmt chunk
                // directly follows the 12-byte RIFF header.
                var channels = BitConverter.ToInt16(_bytes, 22);
                var frequency = BitConverter.ToInt32(_bytes, 24);
                var bits = BitConverter.ToInt16(_bytes, 34);
                // Each chunk has a 4-byte id and a 4-byte length, so the next one starts 8 +
                // length bytes on; a 16-byte fmt chunk at 12 puts the next chunk at 36.
                for (var chunk = 12; chunk + 8 <= _bytes.Length; chunk += 8 + BitConverter.ToInt32(_bytes, chunk + 4))
                {
                    if (Encoding.ASCII.GetString(_bytes, chunk, 4) == "data")
                    {
                        // Dividing the data length by the bytes per frame gives the samples per
                        // channel; 88200 bytes of 16-bit stereo is 88200 / (2 * 16 / 8) = 22050.
                        var samples = BitConverter.ToInt32(_bytes, chunk + 4) / (channels * bits / 8);
                        return AudioClip.Create(Path.GetFileName(_url), samples, channels, frequency, false);
                    }
                }
                return null;
            }
        }

        public object Current
        {
            get { return _operation; }
        }

        private string CacheFile
        {
            get
            {
                // The same URL always maps to the same fixed-length hex name, which holds no
                // characters a path can't take.
                var hash = SHA1.HashData(Encoding.UTF8.GetBytes(_url));
                return Path.Combine(Application.temporaryCachePath, "www", BitConverter.ToString(hash).Replace("-", string.Empty));
            }
        }

        public bool MoveNext()
        {
            if (_operation == null)
            {
                // A cache hit ends on the first step with no request, so Current stays null.
                if (_cache && File.Exists(CacheFile))
                {
                    _bytes = File.ReadAllBytes(CacheFile);
                    return false;
                }
                _request = UnityWebRequest.Get(_url);
                _operation = _request.Send();
                return true;
            }
            if (_bytes != null || error != null)
            {
                return false;
            }
            if (_request.isError)
            {
                error = _request.error;
            }
            else if (_request.responseCode != 200)
            {
                // Only 200 counts as success; any other status, such as 404, gives "HTTP 404" and
                // leaves bytes null.
                error = "HTTP " + _request.responseCode;
            }
            else
            {
                _bytes = _request.downloadHandler.data;
                if (_cache)
                {
                    // The www folder may not exist yet, and CreateDirectory does nothing when it
                    // already does.
                    Directory.CreateDirectory(Path.GetDirectoryName(CacheFile));
                    File.WriteAllBytes(CacheFile, _bytes);
                }
            }
            return false;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            if (_request != null)
            {
                _request.Dispose();
            }
        }
    } // WWW
} // Ixvalin.Networking.Policy
