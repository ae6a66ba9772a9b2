/*
 * When disabled, hides every ShowHidePanel under this object's parent, active or not, using the
 * list collected at Start.
 */
using System.Linq;
using UnityEngine;

public class ConfigPanel : MonoBehaviour {
    GameObject[] allPanels;

    void Start () {
        ShowHidePanel[] panelsArray = transform.parent.GetComponentsInChildren<ShowHidePanel>(true);
        allPanels = panelsArray.Select(x => x.gameObject).ToArray();
    }

    private void OnDisable() {
        System.Array.ForEach(allPanels, x => x.SetActive(false));
    }
}
