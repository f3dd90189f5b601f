/*
 * A world generator whose constructor and DoProcess both do nothing.
 */
using UnityEngine;

public class StaticGenerator : WorldGenerator
{
	public StaticGenerator ()
	{
	}

	public override void DoProcess (object userData)
	{

	}
}
