/*
 * NPC script that, on the server, repairs damaged tiles and placeables around the NPC on a timer
 * when its custom data enables repair. Activation by a player restarts a talk timer, and the
 * animation shows talk until that timer expires, then idle. The repair pass collects each
 * placeable in the area once before repairing it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
#pragma warning disable

[Factory("NPCs", "Rob")]
public class Rob : NPCScript
{
	private NPC npc;

	private Timer repairTimer = new Timer(300.0);

	private Timer talkTimer = new Timer(10.0);

	public override void init()
	{
		base.init();
		npc = (NPC)scriptedEntity;
		npc.ignoreTerrain = false;
		npc.gravityFactor = 1f;
	}

	public override void OnAnchored(Placeable placeable)
	{
		// The anchored NPC is placed at the anchor's middle, 1.5 units lower on y.
		npc.pos = npc.GetAnchor().Middle + new Vector2(0f, -1.5f);
	}

	public override void update()
	{
		if (gc.net.IsClient)
		{
			return;
		}
		if (repairTimer.expired())
		{
			repairTimer.reset();
			// The timer is reset and then randomized, so repair passes do not run at a fixed
			// 300-second rhythm.
			repairTimer.randomize();
			bool output = false;
			if (npc.customData.get("doRepair", out output) && output)
			{
				DoRepair();
			}
		}
		string key = "idle";
		if (!talkTimer.expired())
		{
			key = "talk";
		}
		// The animation is swapped and rewound only when the key changes, so a running animation
		// is not restarted every frame.
		if (npc.currentAnim != npc.anims[key])
		{
			npc.currentAnim = npc.anims[key];
			npc.currentAnim.rewind();
		}
	}

	private void DoRepair()
	{
		int repairRange = 50;
		// The repair box reaches 50 tiles each way, clamped to 1..size-1 of the world; an NPC at
		// x=20 scans x from 1 up to 69, since the upper bound is exclusive.
		int minX = Mathf.Clamp((int)npc.pos.x - repairRange, 1, npc.currentWorld.width - 1);
		int minY = Mathf.Clamp((int)npc.pos.y - repairRange, 1, npc.currentWorld.height - 1);
		int maxX = Mathf.Clamp((int)npc.pos.x + repairRange, 1, npc.currentWorld.width - 1);
		int maxY = Mathf.Clamp((int)npc.pos.y + repairRange, 1, npc.currentWorld.height - 1);
		List<Placeable> list = new List<Placeable>();
		for (int i = minX; i < maxX; i++)
		{
			for (int j = minY; j < maxY; j++)
			{
				Placeable placeable = npc.EOSWorld.GetPlaceable(i, j);
				// Placeables covering several tiles are collected once, so each gets a single
				// 500-point repair per pass.
				if (placeable != null && !list.Contains(placeable))
				{
					list.Add(placeable);
				}
				if (npc.EOSWorld.IsTileDamaged(i, j))
				{
					npc.EOSWorld.DoRepairTile(i, j, 100, true);
				}
			}
		}
		for (int k = 0; k < list.Count; k++)
		{
			if (list[k].IsDamaged())
			{
				list[k].receiveRepair(500, npc, true);
			}
		}
	}

	public override void OnActivated(PlayerEntity player)
	{
		if (!gc.net.IsClient)
		{
			talkTimer.reset();
		}
	}
}
