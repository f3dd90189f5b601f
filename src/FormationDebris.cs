using UnityEngine;
using Lidgren.Network;

/// <summary>
/// Start and Update are empty, so this component adds no behaviour.
/// </summary>
public class FormationDebris : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}
}
