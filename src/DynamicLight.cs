/*
 * Base light source holding colour, brightness and position, with Draw and InsideLight left to
 * subclasses. It tracks the 64-unit sector it sits in, so Lighting re-registers it when it moves.
 */
using UnityEngine;

public class DynamicLight
{
	public Lighting lighting;

	private Vector2 position;
	public bool _remove { get; private set; }

	public Vector2 Position
	{
		get
		{
			return position;
		}
		set
		{
			if (position == value)
			{
				return;
			}

			// The sector comes from integer-divided coordinates; (130, 70) falls in sector (2, 1).
			int hash = EdgeWorld.GetPointHash((ushort)((int)value.x / 64), (ushort)((int)value.y / 64));
			if (hash != currentSectorID)
			{
				// Sector 0 counts as unassigned: the position and sector are recorded without
				// touching lighting.
				if (currentSectorID != 0)
				{
					// remove old
					lighting.RemoveLightSource(this);

					// add new
					position = value;
					lighting.AddLightSource(this);
				}
				else
				{
					position = value;
				}
				currentSectorID = hash;
			}
			else
				position = value;
		}
	}

	public Color color = Color.white;
	public float brightness;

	private int currentSectorID;

	public void Remove()
	{
		// A repeat call returns early, so the light is removed from lighting only once.
		if (_remove)
			return;
		_remove = true;

		lighting.RemoveLightSource(this);
	}

	public bool HasColor()
	{
		// True unless red, green and blue are all about 1; alpha is ignored.
		return !Mathf.Approximately(color.r, 1) || !Mathf.Approximately(color.g, 1) || !Mathf.Approximately(color.b, 1);
	}

	public virtual void Draw()
	{
	}
	public virtual bool InsideLight(int x, int y)
	{
		return false;
	}
}
