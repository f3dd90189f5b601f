/*
 * Cryopod placeable data. It reads the rod capacity, recharge time, visual effects, a periodic
 * static effect, and the fractions of health, energy and shield restored. _GetToolTip turns these
 * values into tooltip paragraphs.
 */
using LitJson;

[FactoryAttribute("Tangibles", "cryopod")]
public class CryopodData : PlaceableData
{
    public string rodEffect;
    public string emptyEffect;
    public int maxCryorods;
    public int rechargeTime;

    public float staticEffectTimer;
    public string staticEffect;


    public float restoreHealthPercent;
    public float restoreEnergyPercent;
    public float restoreShieldPercent;

    public CryopodData(JsonData data)
        : base(data)
    {
        getString(data, f.S.A.jn(-1639537923), out rodEffect);
        getString(data, f.S.A.jn(-1639537939), out emptyEffect);

        if (!getString(data, f.S.A.jn(-1639537957), out staticEffect))
            staticEffect = string.Empty;

        if (!getFloat(data, f.S.A.jn(-1639537866), out staticEffectTimer))
            staticEffectTimer = 15;

        // Here the fallback is passed directly to getInt: 0 cryorods and a recharge time of 900.
        getInt(data, f.S.A.jn(-1639537874), out maxCryorods, 0);
        getInt(data, f.S.A.jn(-1639537892), out rechargeTime, 900);

        //restore health, energy and shield params
        if (!getFloat(data, f.S.A.jn(-1639537909), out restoreHealthPercent))
            restoreHealthPercent = 0.75f;

        if (!getFloat(data, f.S.A.jn(-1639537810), out restoreEnergyPercent))
            restoreEnergyPercent = 0.25f;

        if (!getFloat(data, f.S.A.jn(-1639537851), out restoreShieldPercent))
            restoreShieldPercent = 0.25f;



    }

    protected override ElementLayout _GetToolTip(Item item, bool addIcon)
    {
        ElementLayout layout = base._GetToolTip(item, addIcon);

        // The fractions are shown as percentages. For example, 0.75 is displayed as 75.
        layout.AddParagraph(f.S.A.jn(-1639537736) + (restoreHealthPercent * 100) + f.S.A.jn(-1639537769), f.S.A.jn(-1639527906));
        layout.AddParagraph(f.S.A.jn(-1639537736) + (restoreEnergyPercent * 100) + f.S.A.jn(-1639537779), f.S.A.jn(-1639527906));
        layout.AddParagraph(f.S.A.jn(-1639537736) + (restoreShieldPercent * 100) + f.S.A.jn(-1639537693), f.S.A.jn(-1639527906));


        // The static effect line, naming the effect and its timer, is only added when an effect is
        // set.
        if (staticEffect != string.Empty)
            layout.AddParagraph(f.S.A.jn(-1639537703) + staticEffect + f.S.A.jn(-1639538639) + staticEffectTimer + f.S.A.jn(-1639538645), f.S.A.jn(-1639527906));

        if (rodEffect != string.Empty)
            layout.AddParagraph(f.S.A.jn(-1639529006), f.S.A.jn(-1639527906));

        layout.AddParagraph(f.S.A.jn(-1639538572) + maxCryorods, f.S.A.jn(-1639527906));
        layout.AddParagraph(f.S.A.jn(-1639538589) + rechargeTime + f.S.A.jn(-1639538621), f.S.A.jn(-1639527906));

        return layout;
    }
}
