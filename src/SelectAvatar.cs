using System;
using System.Collections.Generic;
using Crosstales.FB;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VRM;

/// <summary>
/// Handles avatar loading menu.
/// </summary>
public class SelectAvatar : MonoBehaviour 
{
	// List of extensions the file browser will filter for
	ExtensionFilter filter = new ExtensionFilter("Avatar", new string[] { "vrm" });

	// Avatar that will replace the current one on preview when loading
	GameObject previewAvatar;

	// AssetBundle (if user loaded one)
	AssetBundle bundle;

	// Animator controller that makes avatar idle (even if bundle avatar has an animator)
	public RuntimeAnimatorController idleController;

	// VRM meta data output
	public Text[] infoTexts;

	// Start tracking button (available after successful loading)
	public Button startButton;

	// Called when user hits "Load" button
	public void OpenAvatar()
	{
		string filename = FileBrowser.OpenSingleFile("Open Avatar", string.Empty, new ExtensionFilter[] { filter });
		if (filename == null || filename.Length == 0)
			return;
		LoadAvatar.avatarFilePath = filename; // Remember file name
		// The previous preview and bundle are released before loading, so only one avatar is held
		// at a time.
		if (previewAvatar != null)
		{
			Destroy(previewAvatar);
		}
		if (bundle != null)
		{
			// Unload(true) also destroys objects loaded from the bundle.
			bundle.Unload(true);
			bundle = null;
		}
		previewAvatar = null;

		// Check if VRM
		if (filename.ToLower().EndsWith(".vrm"))
		{
			// Load VRM
			LoadVRM();
		}
		else
		{
			// Assume asset bundle
			LoadBundle();
		}

		// Enable tracking button, only when an avatar was loaded
		startButton.interactable = previewAvatar != null;
		if (previewAvatar == null)
			return;
		
		// Reset animator
		previewAvatar.GetComponent<Animator>().runtimeAnimatorController = idleController;
	}

	// Called when user hits "Track" button
	public void StartTracking()
	{
		SceneManager.LoadScene("Tracking");
	}
	
	// Util to load VRM file
	void LoadVRM() {
		VRMImporterContext importer = new VRMImporterContext();
		importer.Load(LoadAvatar.avatarFilePath);
		previewAvatar = importer.Root;
		Array.ForEach(importer.Root.GetComponentsInChildren<Renderer>(), (r) =>
		{
			r.enabled = true;
		});
		PopulateInfo(importer);
	}

	// Displays VRM meta data
	void PopulateInfo(VRMImporterContext importer) {
		infoTexts[0].transform.parent.gameObject.SetActive(true);
		infoTexts[0].text = importer.Meta.Title;
		infoTexts[1].text = importer.Meta.Version;
		infoTexts[2].text = importer.Meta.Author;
		infoTexts[3].text = importer.Meta.ContactInformation;
		infoTexts[4].text = importer.Meta.Reference;
		// The enum values are used as indices into the label arrays, so the arrays must follow the
		// enum order.
		infoTexts[5].text = VRMExtraUtils.AllowedUseLabel[(int)importer.Meta.AllowedUser];
		infoTexts[6].text = VRMExtraUtils.UsageLabel[(int)importer.Meta.ViolentUssage];
		infoTexts[7].text = VRMExtraUtils.UsageLabel[(int)importer.Meta.SexualUssage];
		infoTexts[8].text = VRMExtraUtils.UsageLabel[(int)importer.Meta.CommercialUssage];
		infoTexts[9].text = importer.Meta.OtherLicenseUrl;
		infoTexts[10].text = VRMExtraUtils.LicenseTypeLabel[(int)importer.Meta.LicenseType];
	}

	// Util to load asset bundle
	void LoadBundle() {
		bundle = AssetBundle.LoadFromFile(LoadAvatar.avatarFilePath);
		if (bundle != null)
		{
			string[] assetNames = bundle.GetAllAssetNames();
			// Only the first asset in the bundle is used as the avatar.
			GameObject res = bundle.LoadAsset<GameObject>(assetNames[0]);
			previewAvatar = Instantiate(res, Vector3.zero, Quaternion.identity);
		}
	}

	// OnDisable is called when the behaviour becomes disabled () or inactive
	void OnDisable()
	{
		if (bundle != null)
		{
			bundle.Unload(true);
		}
	}

	// Called when user hits "Quit" button
	public void Quit()
	{
		Application.Quit();
	}

}
