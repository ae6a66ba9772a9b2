using Crosstales.FB;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadScene : MonoBehaviour
{
    // The last scene bundle, kept loaded while its scene loads and released before the next one
    AssetBundle bundle;

    public void DoLoadScene()
    {
        string scenePath = FileBrowser.OpenSingleFile("Open Scene", string.Empty,
            new ExtensionFilter[] { new ExtensionFilter("Scene", "trscene") });
        if (scenePath == null || scenePath.Length == 0)
            return;
        if (bundle != null)
            bundle.Unload(false);
        bundle = AssetBundle.LoadFromFile(scenePath);
        if (bundle != null)
        {
            // Loads only the first scene in the bundle, added on top of the current scenes.
            SceneManager.LoadScene(bundle.GetAllScenePaths()[0], LoadSceneMode.Additive);
        }
    }
}
