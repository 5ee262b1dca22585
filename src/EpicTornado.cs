/*
 * Its Start and Update hooks are empty, so the component does nothing.
 */
using UnityEngine;

public class EpicTornado : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
