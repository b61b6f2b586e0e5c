using System.Collections;

namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// The app's main view model, one in the scene: it loads the application once the scene has started.
    /// </summary>
    public sealed class MainViewModel : AnalyticsViewModel
    {
        private IEnumerator Start()
        {
            ApplicationState = ApplicationState.Loading;
            yield return null;
            ApplicationState = ApplicationState.Loaded;
        }
    } // MainViewModel
} // Ixvalin.ComponentModel
