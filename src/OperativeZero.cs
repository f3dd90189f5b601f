/*
 * Server-side script for an NPC that stands still and shows a talk animation for 10 seconds after
 * a player activates it. It rests on its anchor and is subject to terrain and gravity.
 */
using UnityEngine;

[Factory("NPCs", "OperativeZero")]
public class OperativeZero : NPCScript {
	
	private NPC npc;
	private Timer talkTimer = new Timer(10.0);
	
	public override void init()
	{
		base.init();
		npc = (NPC)scriptedEntity;
		scriptedEntity.ignoreTerrain = false;
		npc.gravityFactor = 1;
	}
	
	public override void OnAnchored(Placeable placeable)
	{
		// Places the NPC 1.5 units along -y from the anchor's middle.
		npc.pos = npc.GetAnchor().Middle + new Vector2(0, -1.5f);
	}
	
	public override void update()
	{
		base.update();
		
		if(gc.net.IsClient) {
			return;
		}
		
		string action = "Stand";
		// While the 10-second timer is still running after reset, the Talk animation plays.
		// Otherwise the NPC stands.
		if(!talkTimer.expired()) {
			action = "Talk";
		}
		// Animation is swapped and rewound only on a change, so an animation already playing is
		// not restarted every update.
		if (npc.currentAnim != npc.anims[action]) {
			npc.currentAnim = npc.anims[action];
			npc.currentAnim.rewind();
		}
	}
	
	public override void OnActivated(PlayerEntity player)
	{
		if(gc.net.IsClient) {
			return;
		}
		talkTimer.reset();
	}
	
}
