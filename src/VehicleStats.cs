using System;
using UnityEngine;

//Used for some basic vehicle information, mostly the stuff displayed in the vehicle inventory matrix
public struct VehicleStats
{
	public string icon; //Guid from Items.guidByName
	public ElementLayoutInfo info; //This is the tooltip for the vehicle icon
	/// <summary>
	/// Current and max values are separate ints; no clamping is done here.
	/// </summary>
	public int health;
	public int fuel;
	public int energy;
	public int maxHealth;
	public int maxFuel;
	public int maxEnergy;
}
