/*
 * ScriptableObject with no fields and empty Start and Update methods.
 */
using UnityEngine;

public class CommonData : ScriptableObject
{
	void Start () {
	
	}
	
	void Update () {
	
	}
}
