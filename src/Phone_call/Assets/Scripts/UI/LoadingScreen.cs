/*
 * A persistent overlay whose first child is the visible loading panel: Show sets the text and
 * activates that child, and Hide deactivates it. Scene loads run as coroutines on the single
 * static instance and keep the panel shown until the loads report they are done.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using UnityEngine.SceneManagement;

public class LoadingScreen : MonoBehaviour
{

	private static LoadingScreen Instance;

	[SerializeField]
	private TextMeshProUGUI loadingText;
	private string standardDescription = "Loading...";

	private void Awake()
	{
		if (!Instance) {
			Instance = this;
		}
		else {
			Destroy(this.gameObject);
		}
		DontDestroyOnLoad(gameObject);
		Hide();
	}

	public static void LoadScene(string sceneName, string description)
	{
		Instance.StartCoroutine(IELoadScene(sceneName, description));
	}

	public static void LoadScene(SceneBundle bundle, string description)
	{
		Instance.StartCoroutine(IELoadScene(bundle, description));
	}

	/// <summary>
	/// Checks once per frame until the single-mode load finishes.
	/// </summary>
	public static IEnumerator IELoadScene(string sceneName, string description)
	{
		Show(description);
		var operation = SceneManager.LoadSceneAsync(sceneName);

		while (!operation.isDone) {
			yield return null;
		}
		Hide();
	}
	/// <summary>
	/// Starts every scene of the bundle at once, loading Standard scenes in Single mode and
	/// Addative ones additively. It then checks once per frame until every operation reports done.
	/// </summary>
	public static IEnumerator IELoadScene(SceneBundle bundle, string description)
	{
		Show(description);
		AsyncOperation[] operations = new AsyncOperation[bundle.Scenes.Length];
		for (int x = 0; x < bundle.Scenes.Length; x++) {
			operations[x] = SceneManager.LoadSceneAsync(bundle.Scenes[x].sceneName, bundle.Scenes[x].loadType == SceneBundle.SceneItem.LoadType.Standard ? LoadSceneMode.Single : LoadSceneMode.Additive);
		}

		float r;
		bool isDone;
		do {
			r = 0.0f;
			isDone = true;

			foreach (var item in operations) {
				if (!item.isDone) {
					isDone = false;
				}
				r += Mathf.Clamp01(item.progress / 0.9f / bundle.Scenes.Length);
			}
			yield return null;

		} while (!isDone);
		Hide();
	}


	public static void Show()
	{
		Instance.loadingText.text = Instance.standardDescription;
		// Show and Hide need the panel to be child 0 of this object.
		Instance.transform.GetChild(0).gameObject.SetActive(true);
	}
	public static void Show(string description)
	{
		Instance.loadingText.text = description;
		Instance.transform.GetChild(0).gameObject.SetActive(true);
	}
	public static void Hide()
	{
		Instance.transform.GetChild(0).gameObject.SetActive(false);
	}
}
