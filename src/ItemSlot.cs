/// <summary>
/// Each value's integer indexes Inventory's equipped array, whose size is the count of values.
/// </summary>
public enum ItemSlot
{
	Weapon,
	Shield,
	Armor,
	Helm
}
