/*
 * Registers a Refinery subclass that adds no behaviour of its own.
 */
using UnityEngine;

[Factory("Placeables", "TrainingRefinery")]
public class TrainingRefinery : Refinery

{
	public TrainingRefinery() {
	}
}
