/*
 * Asset listing scenes to load together, each marked as a standard load or an additive one, read
 * by LoadingScreen.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SceneBundle", menuName = "ScriptableObjects/SceneBundle", order = 1)]
public class SceneBundle : ScriptableObject
{
	public SceneItem[] Scenes;
	[System.Serializable]
	public struct SceneItem
	{
		public LoadType loadType;
		public enum LoadType { Standard, Addative }
		public string sceneName;
	}
}
