// Stand-in of the MediaPlayerCtrl video decoder component: plain, decodes nothing. A loaded video plays a
// nominal length, its seek position advancing with the frames' time. Not part of the app.
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    /// <summary>The nominal length of every video, in milliseconds.</summary>
    public const int NominalDuration = 10000;

    public string m_strFileName;
    public bool m_bAutoPlay = true;
    public bool m_bLoop;
    public bool m_bFullScreen;

    private bool _loaded;
    private bool _playing;
    private float _position;
    private Texture2D _texture;

    public void Load(string strFileName)
    {
        m_strFileName = strFileName;
        _loaded = true;
        _position = 0;
    }

    public void Play()
    {
        _playing = _loaded;
    }

    public void Pause()
    {
        _playing = false;
    }

    public void Stop()
    {
        _playing = false;
        _position = 0;
    }

    public void UnLoad()
    {
        Stop();
        _loaded = false;
        _texture = null;
    }

    public Texture GetVideoTexture()
    {
        return _texture;
    }

    public int GetSeekPosition()
    {
        return (int)_position;
    }

    public int GetDuration()
    {
        return _loaded ? NominalDuration : 0;
    }

    /// <summary>The first frame is there one frame after loading.</summary>
    private void Update()
    {
        if (_loaded && _texture == null)
        {
            _texture = new Texture2D(640, 360);
            return;
        }
        if (!_playing)
        {
            return;
        }
        _position += Time.deltaTime * 1000;
        if (_position >= NominalDuration)
        {
            _position = m_bLoop ? 0 : NominalDuration;
            _playing = m_bLoop;
        }
    }
}
