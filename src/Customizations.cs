using System;
using System.Collections.Generic;

using LitJson;

[FactoryAttribute("Tangibles", "customization")]
/// <summary>
/// CustomizationData expands upon the normal BodyPart data to include
/// 2 extra pieces of information:
///
/// GenderRequirement : If set to either Male or Female, currentenly players
/// cannot select parts that are gender-based opposite of them.
///
/// Priority : The order of the parts that each button is set to through the creator GUI
/// </summary>
public class CustomizationData : BodyPartData
{
    public GenderRequirement genderRequirement; // needed by the accessories, everything else is GenderRequirement.None
    public int priority;
    public bool hideWithHelmet; // only used on Hair and Accessories

    public CustomizationData(JsonData json)
        : base(json)
    {
        TangibleData.getEnum<GenderRequirement>(json, "genderRequirement", out genderRequirement);
        TangibleData.getInt(json, "priority", out priority);

        // hideWithHelmet is only read for Hair and Accessory parts; other parts keep false.
        if (bodyPart == BodyPart.Hair || bodyPart == BodyPart.Accessory)
        {
            TangibleData.getBoolean(rootJson, "hideWithHelmet", out hideWithHelmet);
        }
    }
}

public class CustomizationPrioritizer : IComparer<CustomizationData>
{
    /// <summary>
    /// Sorting metric, sorts based on order as described above
    /// </summary>
    public int Compare(CustomizationData x, CustomizationData y)
    {
        // Compares y to x, so higher priority sorts first, e.g. 1, 3, 2 sorts to 3, 2, 1.
        return y.priority.CompareTo(x.priority);
    }
}

public class Customizations
{
    // These are all the customization part of the database, split by gender
    // The GenderReqruiement is super smart, and just splits these out like this.
    public static List<CustomizationData> maleHeads = new List<CustomizationData>();
    public static List<CustomizationData> maleHairs = new List<CustomizationData>();
    public static List<CustomizationData> femaleHeads = new List<CustomizationData>();
    public static List<CustomizationData> femaleHairs = new List<CustomizationData>();
    public static List<CustomizationData> accessories = new List<CustomizationData>();
    public static List<HairColorData> hairColors = new List<HairColorData>();

    // This is found in EGame, needs to called after the database is parsed
    public static void init()
    {
        List<CustomizationData> parts =  EGame.i.getDatabase().getTangibles<CustomizationData>();

        foreach(CustomizationData part in parts)
        {
            if (part.genderRequirement == GenderRequirement.Male)
            {
                if (part.bodyPart == BodyPart.Head)
                    maleHeads.Add(part);
                else if (part.bodyPart == BodyPart.Hair)
                    maleHairs.Add(part);
                else if (part.bodyPart == BodyPart.Accessory)
                    accessories.Add(part);
            }
            else if (part.genderRequirement == GenderRequirement.Female)
            {
                if (part.bodyPart == BodyPart.Head)
                    femaleHeads.Add(part);
                else if (part.bodyPart == BodyPart.Hair)
                    femaleHairs.Add(part);
                else if (part.bodyPart == BodyPart.Accessory)
                    accessories.Add(part);
            }
            else if (part.bodyPart == BodyPart.Accessory)
                accessories.Add(part);
            else if (part.bodyPart == BodyPart.Head)
            {
                maleHeads.Add(part);
                femaleHeads.Add(part);
            }
            else if (part.bodyPart == BodyPart.Hair)
            {
                maleHairs.Add(part);
                femaleHairs.Add(part);
            }
        }

        hairColors = EGame.i.getDatabase().getTangibles<HairColorData>();
        hairColors.Sort(new HairColorPrioritizer());
        hairColors.Reverse();

        // Just an instant/template of sorter that is described above
        CustomizationPrioritizer prior = new CustomizationPrioritizer();
        maleHeads.Sort(prior);
        maleHeads.Reverse();
        maleHairs.Sort(prior);
        maleHairs.Reverse();
        femaleHeads.Sort(prior);
        femaleHeads.Reverse();
        femaleHairs.Sort(prior);
        femaleHairs.Reverse();
        accessories.Sort(prior);
        accessories.Reverse();
    }

    // Takes a guid and gives back the matching customization from the male hairs.
    public static CustomizationData GetCustomizationByGUID(BodyPart part, string guid)
    {
        foreach (CustomizationData cust in maleHairs)
            if (cust.guid == guid)
                return cust;
        return null;
    }
}
