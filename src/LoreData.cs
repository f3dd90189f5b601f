using LitJson;

/// <summary>
/// A codex book: its pages are unlocked one by one (Codex.UnlockLore)
/// </summary>
[Factory("Tangibles", "lore")]
public class LoreData : TangibleData
{
    public LorePage[] pages;

    public LoreData(JsonData json) : base(json)
    {
        if (!json.Contains("pages") || !json["pages"].IsArray)
        {
            pages = new LorePage[0];
            return;
        }
        pages = new LorePage[json["pages"].Count];
        for (int i = 0; i < pages.Length; i++)
        {
            getString(json["pages"][i], "title", out pages[i].title);
            getString(json["pages"][i], "body", out pages[i].body);
        }
    }
}
