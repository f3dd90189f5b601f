/*
 * Reads a tangible's ammo type from its JSON when constructed.
 */
using UnityEngine;
using LitJson;

namespace Factories {
	[Factory("Tangibles", "ammo")]
	public class AmmoData : TangibleData {
	
		public AmmoType ammoType;
	
		public AmmoData (JsonData json) : base(json)
		{
			getEnum<AmmoType>(json, Strings.Tangible.ammoType, out ammoType);
		}

	}
}
