using Crosstales.FB;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadScene : MonoBehaviour
{
    public void DoLoadScene()
    {
        string scenePath = FileBrowser.OpenSingleFile("Open Scene", string.Empty,
            new ExtensionFilter[] { new ExtensionFilter("Scene", "trscene") });
        if (scenePath == null || scenePath.Length == 0)
            return;
        AssetBundle bundle = AssetBundle.LoadFromFile(scenePath);
        if (bundle != null)
        {
            // Loads only the first scene in the bundle, added on top of the current scenes.
            SceneManager.LoadScene(bundle.GetAllScenePaths()[0], LoadSceneMode.Additive);
        }
    }
}
