// Stand-in of the Everyplay screen-recording SDK: plain. Recording is supported unless a test says
// otherwise (SetSupported); stopping writes a blank .mp4 under Application.temporaryCachePath. Not part of
// the app.
using System;
using System.IO;

using UnityEngine;

public static class Everyplay
{
    private static bool _supported = true;
    private static bool _recording;

    public static event Action<bool> ReadyForRecording;
    public static event Action RecordingStarted;
    public static event Action RecordingStopped;

    public static bool IsSupported()
    {
        return _supported;
    }

    /// <summary>Stand-in only: a test plays a device without recording.</summary>
    public static void SetSupported(bool supported)
    {
        _supported = supported;
    }

    public static void Initialize()
    {
        if (ReadyForRecording != null)
        {
            ReadyForRecording(_supported);
        }
    }

    public static void SetLowMemoryDevice(bool lowMemory)
    { }

    public static void SetMotionFactor(int factor)
    { }

    public static void SetTargetFPS(int fps)
    { }

    public static void StartRecording()
    {
        if (!_supported || _recording)
        {
            return;
        }
        _recording = true;
        if (RecordingStarted != null)
        {
            RecordingStarted();
        }
    }

    public static void StopRecording()
    {
        if (!_recording)
        {
            return;
        }
        _recording = false;
        var folder = Path.Combine(Application.temporaryCachePath, "recordings");
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, DateTime.Now.Ticks + ".mp4"), new byte[16]);
        if (RecordingStopped != null)
        {
            RecordingStopped();
        }
    }

    internal static void Reset()
    {
        _supported = true;
        _recording = false;
        ReadyForRecording = null;
        RecordingStarted = null;
        RecordingStopped = null;
    }
}
