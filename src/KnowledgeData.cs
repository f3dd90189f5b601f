/*
 * Knowledge entry read from JSON, holding a category, mark type, XP requirement, quest and lore
 * unlocks, an optional category it unlocks, and its schematic guids.
 */
using System;
using UnityEngine;
using LitJson;

[Factory("Tangibles", "knowledge")]
public class KnowledgeData : TangibleData
{
	/// <summary>
	/// This initializer is overwritten, because getEnum assigns its out argument in the
	/// constructor.
	/// </summary>
	public KnowledgeCategory category = KnowledgeCategory.Utilities;
	public KnowledgeMarkType markType;
	public string[] schematicGUIDs;
	public int xpRequirement;
	public string questUnlock;

	public string loreUnlockGUID;
	public int loreUnlockPage;

	public KnowledgeCategory unlockedCategory = KnowledgeCategory.Count;

	public KnowledgeData(JsonData data) : base(data)
	{
		getEnum<KnowledgeCategory>(data, "category", out category);

		getEnum<KnowledgeMarkType>(data, "markType", out markType);
		getInt( data, "xpRequirement", out xpRequirement );
		getString(data, "questUnlock", out questUnlock);

		getString(data, "loreUnlockGUID", out loreUnlockGUID);
		getInt(data, "loreUnlockPage", out loreUnlockPage);

		// When unlocksCategory can't be read, the field is forced to Count, the same value as its
		// initializer.
		if( !getEnum<KnowledgeCategory>(data, "unlocksCategory", out unlockedCategory) )
		{
			unlockedCategory = KnowledgeCategory.Count;
		}

		// schematicGUIDs stays null unless the key holds an array; each element is read by index.
		if (data.Contains("schematicGUIDs") && data["schematicGUIDs"].IsArray)
		{
			JsonData tmpData = data["schematicGUIDs"];
			int num = tmpData.Count;
			schematicGUIDs = new string[num];
			
			for (int i = 0; i < num; i++)
			{
				string tmp = string.Empty;
				getString(tmpData, i, out tmp);
				schematicGUIDs[i] = tmp;
			}
		}
	}
}
