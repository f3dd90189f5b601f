[Factory("Tangibles", "effect")]
public class StatusEffectData : TangibleData
{
    /// <summary>
    /// Null when the JSON has no category.
    /// </summary>
    private string category; //Effects are only allowed to have one per category
    private int catHash;
    //Other Data
    public int priority; //If category effects conflict the higher one will be applied. (Higher numer = higher priority)
    public bool positiveEffect; //This is a buff
    public float lifeTime; //How long does the effect last for
    public int effectPower; //For iterating on an effect ie get hit 6 times get quad damage
    public DamageType damageType; //Is this effect some kind of elemental type?
    public PlayerAttributes addAttributes; //Add some player attributes
    public bool disableFlying;


    public string deactivateSound;
    public StatusEffectData(LitJson.JsonData data)
        : base(data)
    {
        if (!TangibleData.getString(data, "category", out category))
        {
            category = null;
            catHash = 0;
        }
        else
        {
            catHash = category.GetHashCode();
        }

        if (!TangibleData.getInt(data, "priority", out priority))
            priority = 0;

        TangibleData.getPlayerAttributes(rootJson, "attributes", out addAttributes);

        // Defaults when absent: priority 0, damage type True, lifetime 0 (never expires), power 1,
        // positive effect true.
        if (!TangibleData.getEnum<DamageType>(data, "damageType", out damageType))
            damageType = DamageType.True;

        if (!TangibleData.getBoolean(data, "disableFlying", out disableFlying))
            disableFlying = false;
        
        if (!TangibleData.getFloat(data, "lifeTime", out lifeTime))
            lifeTime = 0;

        if (!TangibleData.getInt(data, "effectPower", out effectPower))
            effectPower = 1;

        if (!TangibleData.getBoolean(data, "positiveEffect", out positiveEffect))
            positiveEffect = true;

        TangibleData.getString(data, "deactivateSound", out deactivateSound);
    }

    /// <summary>
    /// No category specified
    /// </summary>
    /// <returns></returns>
    public bool NoCategory()
    {
        return category == null;
    }

    /// <summary>
    /// Use this if both effects have a category (check for null before calling this) 
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public bool CategoryEqual(StatusEffectData data)
    {
        // Plain string equality. Two effects without a category also compare equal, so check
        // NoCategory first.
        return data.category == this.category;
    }
}
