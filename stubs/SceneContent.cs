// A script of the sample 3D scene that the replacement server serves as an asset bundle
// (stubs/Server/files/statue.bundle): it records the messages the scene's view model broadcasts to its
// children. Content for the stand-in, not part of the app.
using System.Collections.Generic;

using UnityEngine;

public class SceneContent : MonoBehaviour
{
    public readonly List<string> Received = new List<string>();

    private void OnPaused()
    {
        Received.Add("OnPaused");
    }

    private void OnResumed()
    {
        Received.Add("OnResumed");
    }

    private void OnReset()
    {
        Received.Add("OnReset");
    }

    private void OnLost()
    {
        Received.Add("OnLost");
    }

    private void OnTracked()
    {
        Received.Add("OnTracked");
    }
}
