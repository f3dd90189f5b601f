/// <summary>
/// What an item is used by, keyed in the billboard quests' item factory (ItemFactoryKey&lt;ItemUser&gt;)
/// </summary>
public class ItemUser
{
}
