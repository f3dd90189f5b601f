/// <summary>
/// Struct giving a category's rank, name, icon path, unlocked state, unlocked category and item
/// slots.
/// </summary>
public struct KnowledgeSetupInfo
{
	public string category;

	public int rank;

	public string name;

	public string iconPath;

	public bool unlocked;

	public string unlockedCategory;

	public ItemSlotInfo[] itemSlotList;
}
