/// <summary>
/// Serializable number and name pair that can be edited in the Unity inspector.
/// </summary>
[System.Serializable]
public class NumberStringPair
{
	public int number;
	public string name;
}
