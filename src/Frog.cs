/*
 * Sets up a frog creature whose behavior runs on the FSM. On init, the non-client side enters the
 * wander state; that state, the pursue state and the jump state pick a jump type and direction.
 * UseRocketPack applies one of three jump presets and looks for a nearby bbitten or butterfly as
 * tongue target. The jump state draws the tongue through DeployTongue, which updates the laser
 * effect and, on the server, broadcasts it; clients read that back in
 * BaseCreature_OnReceiveMessage and replay it.
 */
using UnityEngine;
using System;

using Lidgren.Network;

/// <summary>
/// Completely new frog brain because BaseCreature STINKS!
/// </summary>
/// 
[Factory("Creatures", "Frog")]
public class Frog : BaseCreature
{

	public JumpSetting jumpSetting;
	public int jumpSelection;
	public float directionSelect;
	public bool theJumpDirection;
	public Creature tongueTarget;
	public Laser tongueFX;


	/// <summary>
	/// The presets are jittered once per frog at construction: forward by -2 to 2 and jump by -8 to
	/// 7, since Next's upper bound is exclusive. The index is the jump size, 0 to 2.
	/// </summary>
	JumpSetting[] jumpSettings =new JumpSetting[]
	{
		//hope
		new JumpSetting
		{
			maxVel = new Vector2(10, 50),

			forwardPower = 10 + rand.Next(-2, 3),
			jumpPower = 20 + rand.Next(-8, 8),
		},
		//mid jump
		new JumpSetting
		{
			maxVel = new Vector2(10, 50),
			forwardPower = 15 + rand.Next(-2, 3),
			jumpPower = 30 + rand.Next(-8, 8),
		},
		//far jump
		new JumpSetting
		{
			maxVel = new Vector2(13, 50),
			forwardPower = 18 + rand.Next(-2, 3),
			jumpPower = 35 + rand.Next(-8, 8),
		}
	};


	//smart stuff
	public Timer wanderTimer = new Timer(1.8f);
	public Timer jumpBuffer = new Timer(1.5f);
	public Timer jumpDirectionCheck = new Timer(1f);
	public Timer croakTimer = new Timer(1f);
	public Timer tongueTimer = new Timer(0.2f);
	public Vector2 tonguePos = Vector2.zero;



	public override void BaseCreature_OnInit()
	{
		targetFactionID = 1;




		// Replaces the fixed 1.8 with a random wait between 1.6 and 3.0.
		wanderTimer.set(RandomExtensions.Range(rand, 1.6f, 3.0f));

		scriptedEntity.nearEntityRange = 0.01f;
		scriptedEntity.collides = Collides.Fixed;
		scriptedEntity.mask = CollisionType.B;
		scriptedEntity.checkAgaints = CollisionType.Both;
		scriptedEntity.gravityFactor = 1.0f;
		scriptedEntity.maxVel = new Vector2(8.0f, 20);



		SetAnimation("Idle");

		int val;
		// Starting facing is an even coin flip.
		if(rand.NextDouble() > 0.5){//flip
			val = 1;
		}else{
			val = -1;
		}
		UpdateDirection(val);

		faceMostHated = false; // turn to face enemies?

		// Only the non-client side runs AI; clients get the tongue through network messages.
		if(!gc.net.IsClient){ //Don't AI clients
			this.FSM.ChangeState(FrogWanderChoice.i);
		}

		// The laser starts hidden, and all later uses check tongueFX for null.
		tongueFX = scriptedEntity.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>("frogtongue"));
		if(tongueFX != null) {
			tongueFX.SetVisible(false);
		}
	}


    /// <summary>
    /// Clearing jumpSetting is what the jump state waits for, along with standing, before it
    /// leaves.
    /// </summary>
    public void StopRocketJump()
	{
		scriptedEntity.maxVel = new Vector2(13, 20);
		jumpSetting = null;
	}

	/// <summary>
	/// The main method that sets up the jang for Frog
	/// </summary>
	/// <param name="jumpTypeIndex">Index for jump setting, more energy, higher index.</param>
	/// <param name="direction">Direction to jump.</param>
	public void UseRocketPack(int jumpTypeIndex, float direction)
	{
		// A jump starts only from the ground, and not while the previous preset reports it is
		// blocked.
		if(!scriptedEntity.standing){
			return;
		}
		if(jumpSetting != null && jumpSetting.IsBlocked()){
			return;
		}
		//load up the jump settings
		jumpSetting = jumpSettings[jumpTypeIndex];
		var baseForwardPower = jumpSetting.forwardPower;
		var baseJumpPower = jumpSetting.jumpPower;
		//randomize differently
		jumpSetting.forwardPower += rand.Next(-2, 3);
		jumpSetting.jumpPower += rand.Next(-5, 5);

		// Jump power has a floor of 20: a base of 12 rolled up to 15 becomes 20.
		if(jumpSetting.jumpPower < 20){//make sure the values are not negative
			jumpSetting.jumpPower = 20;
		}
		jumpSetting.direction = direction;

		jumpSettings[jumpTypeIndex].set(scriptedEntity);
		jumpSetting.forwardPower = baseForwardPower;
		jumpSetting.jumpPower = baseJumpPower;

		SetAnimation("JumpTONGUE");
		Vector2 start = scriptedEntity.pos * 1;
		// The search point sits 9 units ahead along the acceleration's sign, where zero counts as
		// left, and 6 units down.
		if(scriptedEntity.accel.x > 0){
			start.x += 9.0f;
		}else{
			start.x -= 9.0f;
		}
		start.y -= 6;

		tongueTimer.reset();
		tonguePos = Vector2.zero;//reset

		Entity[] hits = new Entity[5];
		scriptedEntity.currentWorld.getEntitiesInRange(start, 6.0f, null, ref hits);
		// The results array is read up to the first null slot. Only the first bbitten or butterfly
		// found becomes the target.
		for(int i = 0; i < hits.Length; i++){
			if(hits[i] == null)break;

			if(hits[i].entityTypeID != EntityType.Creature)continue;//type creature

			Creature hit = (Creature)hits[i];
			if(hit == null)continue;

			if(hit.data.guid == ("bbitten") || hit.data.guid == ("butterfly")){//Only BBITTEN and butterfly are servery
				tongueTarget = hit;
				break;
			}
		}
	}


	public override void BaseCreature_OnStandingStateChange(bool newStandingState)
	{
		if(newStandingState){
			PlaySound("frog_land", true);//play the landing sound
		}
	}

	public override void BaseCreature_onKill()
	{
		Laser.Remove(tongueFX);

		base.BaseCreature_onKill();
	}

	public override void BaseCreature_OnReceiveMessage(NetIncomingMessage msg)
	{
		byte header = msg.ReadByte();

		// The read order must match DeployTongue's write order: four floats, a bool, then pad
		// bits.
		if(header == 27){
			Vector2 start = Vector2.zero;
			Vector2 end = Vector2.zero;
			bool visible = false;
			start.x = msg.ReadFloat();
			start.y = msg.ReadFloat();
			end.x = msg.ReadFloat();
			end.y = msg.ReadFloat();
			visible = msg.ReadBoolean();
			msg.ReadPadBits();
			DeployTongue(start, end, visible);
		}
	}

	public void DeployTongue(Vector2 start, Vector2 end, bool visible)
	{
		if(tongueFX != null) {
			tongueFX.SetPosition(start.x, start.y, end.x, end.y);
			tongueFX.SetVisible(visible);
		}

		// Only the server sends, so clients replaying a received message do not echo it back.
		if(gc.net.IsServer){
			NetOutgoingMessage message = gc.net.CreateMessage(NetMessageType.Unreliable);
			message.Write((byte)27);//packet header

			message.Write(start.x);
			message.Write(start.y);
			message.Write(end.x);
			message.Write(end.y);
			message.Write(visible);
			message.WritePadBits();

			SendMessage(message, false);
		}
	}
}
