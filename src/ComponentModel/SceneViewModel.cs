namespace Ixvalin.ComponentModel
{
    /// <summary>
    /// A view model of content shown on the recognised target.
    /// </summary>
    public class SceneViewModel : ViewModel
    {
    } // SceneViewModel
} // Ixvalin.ComponentModel
