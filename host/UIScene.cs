/*
 * Instantiates the GameUI prefab, names it GameUI, and returns its GameUI component.
 */
using UnityEngine;

public static partial class Scenes
{
	public static GameUI BuildGameUI ()
	{
		GameObject ui = (GameObject)Object.Instantiate (Resources.Load ("Prefabs/UI/GameUI"));
		ui.name = "GameUI";
		return ui.GetComponent<GameUI> ();
	}
}
