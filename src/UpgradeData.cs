using LitJson;

[Factory("Tangibles", "upgrade")]
public class UpgradeData : TangibleData
{
    public PlayerAttributes attributes;
    public string[] gifts;

    public UpgradeData(JsonData json) : base(json)
    {
        // Upgrades modify bonus player attributes.
        getPlayerAttributes(json, "attributes", out attributes);

        // Tech upgrades can award different things to the player.
        if (json.Contains("gifts") && json["gifts"].IsArray)
        {
            // gifts stays null when the key is missing or is not an array. ApplyUpgrade checks for
            // that null.
            var gifts = json["gifts"];
            this.gifts = new string[gifts.Count];
            for (int i=0; i< this.gifts.Length; i++)
            {
                // Each element is cast to string, so gift entries are expected to be tangible
                // guids.
                this.gifts[i] = (string)gifts[i];
            }
        }
    }
}
