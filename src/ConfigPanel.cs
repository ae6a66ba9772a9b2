using UnityEngine;

public class ConfigPanel : MonoBehaviour {
    GameObject[] allPanels;

    /// <summary>
    /// Includes inactive panels so all sibling panels can be found and closed later.
    /// </summary>
    void Start () {
        ShowHidePanel[] panelsArray = transform.parent.GetComponentsInChildren<ShowHidePanel>(true);
        allPanels = System.Linq.Enumerable.ToArray(
            System.Linq.Enumerable.Select(panelsArray, x => x.gameObject));
    }

    /// <summary>
    /// Hiding the config panel also hides every sub-panel under the same parent.
    /// </summary>
    private void OnDisable() {
        System.Array.ForEach(allPanels, x => x.SetActive(false));
    }
}
