/*
 * Hair colour tangible that adds a priority to the HSV colour data, plus a comparer that sorts
 * colours by that priority.
 */
using System;
using System.Collections.Generic;
using LitJson;

[FactoryAttribute("Tangibles", "hairColor")]
public class HairColorData : HSVColorData 
{
	public int priority;
	
	public HairColorData (JsonData json) : base(json)
	{
		TangibleData.getInt (json, "priority", out priority);
	}
}

public class HairColorPrioritizer : IComparer<HairColorData>
{
	public int Compare (HairColorData x, HairColorData y)
	{
		// The arguments are swapped to sort in descending order, so priority 5 comes before
		// priority 2.
		return y.priority.CompareTo(x.priority);
	}
}
