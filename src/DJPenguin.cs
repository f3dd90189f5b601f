/*
 * Runs a rhythm-based boss that stays in place and, once hurt, alternates between a vulnerable
 * build-up phase and shielded attack phases. In both phases it glows its center speaker and eight
 * speaker creatures on a beat, driven by bitmask patterns, while keeping up to fifteen mortar
 * creatures respawned. On non-client instances BaseCreature_Update moves a Silent, BuildUp, Attack
 * state machine; each state change calls GetNewSpeakerPattern, which picks a pattern and resets
 * waveTimer, and each wave tick plays one pattern step. Visual and sound state goes through
 * SetActiveFX, SetSpeakerColor and SetGlowTimer. The server sends these as one-byte events that
 * BaseCreature_OnReceiveMessage replays on clients. A defeat is stored in the dungeon room, so a
 * reload starts the boss already dead.
 */
using System;
using System.Linq;
using Lidgren.Network;
using Frontiers;


[Factory("Creatures", "DJPenguin")]
public class DJPenguin : BaseCreature
{
	/// <summary>
	/// Set by SetGlowTimer and cleared when centerSpeakerGlowTimer expires, so each glow ends in a
	/// single FireCenterSpeaker call.
	/// </summary>
	bool firePending = false;
	public DJPenStates djPenState;

	/// <summary>
	/// Length of one Attack phase, passed to rageTimer.set.
	/// </summary>
	double rageTimeLength = 15f;
	/// <summary>
	/// 3 / 1.3, about 2.31, set on rageTimer when an Attack phase ends.
	/// </summary>
	double postRageTimeLength = 3.0 / 1.3;
	/// <summary>
	/// Beats per minute. GetAdjustedWaveTime divides its beat-scaled input by this, so 210 becomes
	/// about 1.62 per step.
	/// </summary>
	double bpm = 130f;

	/// <summary>
	/// Counts down from 10, once per Attack phase. BuildUp compares it with the current health
	/// tenth, so an Attack starts each time health falls into a lower tenth of maxHealth.
	/// </summary>
	int rageModesDone = 10;
	/// <summary>
	/// How long the center speaker glows before it fires. SetSpeakerColor sets it to 1.5, 1.2 or
	/// 0.8 as health drops.
	/// </summary>
	double glowTime = 1.5f;

	/// <summary>
	/// Interval between pattern steps. On non-client instances GetNewSpeakerPattern sets it
	/// whenever a pattern is chosen, including during init.
	/// </summary>
	Timer waveTimer = new Timer (120.0 / 130.0);
	Timer speakerFireBounceTimer = new Timer (0.5f);
	/// <summary>
	/// Restarted by FireCenterSpeaker; while it runs, Update shifts the main speaker effects
	/// sideways as a recoil.
	/// </summary>
	Timer centerSpeakerBounceTimer = new Timer (0.5f);

	/// <summary>
	/// Health percentages below which GetAdjustedWaveTime shortens pattern steps and changes the
	/// shield colour; below 40 both reductions apply.
	/// </summary>
	int firstSpeedIncrease = 70;
	int secondSpeedIncrease = 40;

	System.Random random = new System.Random ();

	/// <summary>
	/// Paired effects: SetActiveFX shows the Attack one of each pair and hides the BuildUp one, or
	/// the reverse.
	/// </summary>
	AnimationEffect DJPenAttack;
	AnimationEffect DJPenBuildUp;
	AnimationEffect Back;

	/// <summary>
	/// This pair is switched by Update from centerSpeakerGlowTimer, not by SetActiveFX.
	/// </summary>
	AnimationEffect MainSpeakerAttack;
	AnimationEffect MainSpeakerBuildUp;
	AnimationEffect RedButtonAttack;
	AnimationEffect RedButtonBuildUp;
	AnimationEffect BlueEyeAttack;
	AnimationEffect BlueEyeBuildUp;
	AnimationEffect MainFan;
	AnimationEffect MainVent;
	AnimationEffect MainExhaustUpper;
	AnimationEffect MainExhaustLower;
	AnimationEffect MainThingy;
	/// <summary>
	/// SetSpeakerColor makes one of the three shields visible; Update fades all three together.
	/// </summary>
	AnimationEffect ShieldBlue;
	AnimationEffect ShieldOrange;
	AnimationEffect ShieldRed;

	/// <summary>
	/// Set to glowTime by SetGlowTimer. While it runs the main speaker shows its attack frames, and
	/// its expiry fires any pending shot.
	/// </summary>
	Timer centerSpeakerGlowTimer = new Timer(0f);
	/// <summary>
	/// Times the Attack phase; it is set to postRageTimeLength when Attack ends.
	/// </summary>
	Timer rageTimer = new Timer(0f);
	/// <summary>
	/// Reset by SetActiveFX on every phase switch. Update turns its ratio into shield alpha, so the
	/// shields fade in or out.
	/// </summary>
	Timer shieldAlphaTimer = new Timer(1f);
	Timer doorTimer = new Timer(5f);

	/// <summary>
	/// Looping overdrive sound, non-null only after SetActiveFX(true) has started it. It is stopped
	/// by SetActiveFX(false) and by onKill.
	/// </summary>
	SoundInstance soundinstance_overdrive;

	SoundData sounddata_death;
	SoundData sounddata_shieldup;
	SoundData sounddata_shielddown;
	SoundData sounddata_shot;

	public CreatureData speakerData;
	public CreatureData mortarPenguinData;

	/// <summary>
	/// Eight speakers; index i responds to bit i of a pattern step.
	/// </summary>
	public DJPenguinSpeaker[] speakerList = new DJPenguinSpeaker[8];
	/// <summary>
	/// Slots stay null when creation fails and are refilled on wave ticks.
	/// </summary>
	public Leaper[] mortarList = new Leaper[15];

	/// <summary>
	/// Scratch reference to the creature just created.
	/// </summary>
	Creature tempCreature;

	/// <summary>
	/// Remaining passes over speakerPattern; when it reaches 0 after a pass, a new pattern is
	/// chosen.
	/// </summary>
	int patternRepeats = 0;

	/// <summary>
	/// Next step to play. Every branch of GetNewSpeakerPattern except the fallback resets it to 0.
	/// </summary>
	int speakerIndex = 0;
	/// <summary>
	/// Each entry is a bitmask: bits 0-7 glow the matching speaker, and bit 14 (16384) starts the
	/// center speaker glow.
	/// </summary>
	int[] speakerPattern;

	/// <summary>
	/// Rest x of the main speaker effects, recorded before any bounce moves them.
	/// </summary>
	float centerSpeakerX;

	/// <summary>
	/// Last build-up pattern number, used to avoid drawing the same one twice in a row.
	/// </summary>
	int lastPattern = 0;

	/// <summary>
	/// Projectile speed handed to the speakers and to the center shot; every branch of
	/// GetNewSpeakerPattern except the fallback sets it to 20.
	/// </summary>
	float projSpeed = 10f;
	
	/// <summary>
	/// Sets up the body and effects on every instance. It returns early if the room records a
	/// defeat, and leaves minion spawning and the first pattern to non-client instances.
	/// </summary>
	public override void BaseCreature_OnInit ()
	{
        scriptedEntity.anims.Add("idle", new Animation(new AnimationSheet("DJ_Penguin_base", 320, 288), 0.1f, new int[]{ 0 }, false));
		scriptedEntity.currentAnim = scriptedEntity.anims["idle"];

		// A 4 × 6 box. An offset of minus half the size centres it on pos, and every effect below
		// is placed relative to -offset.
		scriptedEntity.size = new UnityEngine.Vector2(5f,7f) - UnityEngine.Vector2.one;
		scriptedEntity.offset = -(scriptedEntity.size / 2);
		scriptedEntity.collides = Collides.Never;
		scriptedEntity.mask = CollisionType.B;
		scriptedEntity.checkAgaints = CollisionType.A;
		scriptedEntity.ignorePlatforms = true;
		scriptedEntity.useNaviator = false;
		scriptedEntity.ignoreTerrain = true;
		scriptedEntity.ignoreDamage = false;
		targetFactionID = 1;

		((Creature)scriptedEntity).allowAutoCleanup = false;
		aggroRange = 100;
		faceMostHated = false;
		scriptedEntity.name = "D.J Penguin";
		scriptedEntity.useBossHealthBar = true;

        // The generator is powered while the boss is idle, switched off on the first hit, and
        // powered again on death.
        Placeable generator = scriptedEntity.EOSWorld.placeableLayer.getPlaceableByTag("DJPenguinGenerator");
        if (generator != null)
            generator.SetPowered(true);

        // The platform stays unpowered until the boss is defeated.
        Placeable platform = scriptedEntity.EOSWorld.placeableLayer.getPlaceableByTag("DJPenguinPlatform");
        if (platform != null)
            platform.SetPowered(false);

        DungeonRoom room = GetDungeonRoom();
        if (room != null)
        {
            bool defeated = false;
            room.customData.get("DJPengDefeated", out defeated);
            // A defeat saved by onKill makes a reload hide the boss, power the platform and tell
            // clients it is dead, skipping all effect and minion setup.
            if (defeated)
            {
                UnityEngine.Debug.Log("DJ did it dead");
                scriptedEntity.visible = false;
                djPenState = DJPenStates.Dead;
                if (platform != null)
                    platform.SetPowered(true);

                if (gc.net.IsServer)
                {
                    NetOutgoingMessage msg = gc.net.CreateMessage(1);
                    msg.Write((byte)DJPenEvent.Dead);
                    SendMessage(msg);
                }
                return;
            }
        }

        // Starts the main speaker glowing without a shot, because firePending is still false.
        centerSpeakerGlowTimer.set(glowTime);

		DJPenAttack = new AnimationEffect(-scriptedEntity.offset.x + 0.5f, -scriptedEntity.offset.y - 2.8f, "DJ_Penguin_head_attack", 96, 64, 0.066f, new int[]{11,12,13,14,15,16,17,18});
		DJPenBuildUp = new AnimationEffect(-scriptedEntity.offset.x + 0.5f, -scriptedEntity.offset.y - 2.8f, "DJ_Penguin_head_attack", 96, 64, 0.066f, new int[]{2,3,4,5,6,7,8,9});
		DJPenBuildUp.visible = false;

		Back = new AnimationEffect(-scriptedEntity.offset.x, -scriptedEntity.offset.y, "DJ_Penguin_back", 320, 288, 0.066f, new int[]{0});

		MainSpeakerAttack = new AnimationEffect(-scriptedEntity.offset.x - 1.75f, -scriptedEntity.offset.y + 1.25f, "DJ_Penguin_base_effects", 96, 128, 0.066f, new int[]{2,3,4,5});
		MainSpeakerBuildUp = new AnimationEffect(-scriptedEntity.offset.x - 1.75f, -scriptedEntity.offset.y + 1.25f, "DJ_Penguin_base_effects", 96, 128, 0.066f, new int[]{0});
		MainSpeakerBuildUp.visible = false;

		centerSpeakerX = MainSpeakerAttack.pos.x;
		
        RedButtonAttack = new AnimationEffect(-scriptedEntity.offset.x + 2.4f, -scriptedEntity.offset.y + 3.0f, "DJ_Penguin_redbutton", 32, 32, 0.066f, new int[]{2,3,4,5,6,7});
		RedButtonBuildUp = new AnimationEffect(-scriptedEntity.offset.x + 2.4f, -scriptedEntity.offset.y + 3.0f, "DJ_Penguin_redbutton", 32, 32, 0.066f, new int[]{0});
		RedButtonBuildUp.visible = false;

		BlueEyeAttack = new AnimationEffect(-scriptedEntity.offset.x - 0.15f, -scriptedEntity.offset.y - 1.2f, "DJ_Penguin_Eye", 64, 64, 0.066f, new int[]{2,3,4,5}, true);
		BlueEyeBuildUp = new AnimationEffect(-scriptedEntity.offset.x - 0.15f, -scriptedEntity.offset.y - 1.2f, "DJ_Penguin_Eye", 64, 64, 0.066f, new int[]{0}, true);


		MainFan = new AnimationEffect(-scriptedEntity.offset.x - 0.7f, -scriptedEntity.offset.y + 2.5f, "DJ_Penguin_fan", 64, 64, 0.066f, new int[]{0,1,2,3});
		MainVent = new AnimationEffect(-scriptedEntity.offset.x + 3.5f, -scriptedEntity.offset.y + 2.5f, "DJ_Penguin_backvent", 64, 64, 0.066f, new int[]{2,3,4,5,6,7});
		MainExhaustUpper = new AnimationEffect(-scriptedEntity.offset.x + 4f, -scriptedEntity.offset.y - 3f, "DJ_Penguin_sideexhaust", 64, 128, 0.066f, new int[]{2,3,4,5,6,7,8,9},true);
		MainExhaustLower = new AnimationEffect(-scriptedEntity.offset.x + 4f, -scriptedEntity.offset.y - 1.75f, "DJ_Penguin_sideexhaust", 64, 128, 0.066f, new int[]{2,3,4,5,6,7,8,9},true);
		MainThingy = new AnimationEffect(-scriptedEntity.offset.x + 3.4f, -scriptedEntity.offset.y + 1.25f, "DJ_Penguin_thingy", 64, 64, 0.066f, new int[]{2,3,4,5});

		ShieldBlue = new AnimationEffect(-scriptedEntity.offset.x - 4.75f, -scriptedEntity.offset.y + 0.25f, "DJ_Penguin_shield", 32, 288, 0.066f, new int[]{0,1,2,3});
		ShieldOrange = new AnimationEffect(-scriptedEntity.offset.x - 4.75f, -scriptedEntity.offset.y + 0.25f, "DJ_Penguin_shieldX", 32, 288, 0.066f, new int[]{0,1,2,3});
		ShieldRed = new AnimationEffect(-scriptedEntity.offset.x - 4.75f, -scriptedEntity.offset.y + 0.25f, "DJ_Penguin_shieldXX", 32, 288, 0.066f, new int[]{0,1,2,3});

		scriptedEntity.effects.addEffect(EffectDepth.First, Back);
		scriptedEntity.effects.addEffect(EffectDepth.First, DJPenAttack);
		scriptedEntity.effects.addEffect(EffectDepth.First, DJPenBuildUp);
		scriptedEntity.effects.addEffect(EffectDepth.First, MainSpeakerAttack);
		scriptedEntity.effects.addEffect(EffectDepth.First, MainSpeakerBuildUp);

		scriptedEntity.effects.addEffect(EffectDepth.Last, BlueEyeAttack);
		scriptedEntity.effects.addEffect(EffectDepth.Last, BlueEyeBuildUp);
		scriptedEntity.effects.addEffect(EffectDepth.Last, MainFan);
		scriptedEntity.effects.addEffect(EffectDepth.Last, MainVent);

		scriptedEntity.effects.addEffect(EffectDepth.Last, RedButtonAttack);
		scriptedEntity.effects.addEffect(EffectDepth.Last, RedButtonBuildUp);
		scriptedEntity.effects.addEffect(EffectDepth.Last, MainThingy);
		scriptedEntity.effects.addEffect(EffectDepth.First, MainExhaustUpper);
		scriptedEntity.effects.addEffect(EffectDepth.First, MainExhaustLower);
		scriptedEntity.effects.addEffect(EffectDepth.First, ShieldBlue);
		scriptedEntity.effects.addEffect(EffectDepth.First, ShieldOrange);
		scriptedEntity.effects.addEffect(EffectDepth.First, ShieldRed);

		sounddata_death = EGame.i.getDatabase().getTangible<SoundData>("DJPenguinDeath");
        sounddata_shieldup = EGame.i.getDatabase().getTangible<SoundData>("DJPenguinShieldUp");
        sounddata_shielddown = EGame.i.getDatabase().getTangible<SoundData>("DJPenguinShieldDown");
        sounddata_shot = EGame.i.getDatabase().getTangible<SoundData>("DJPenguinShot");

		UnityEngine.Debug.Log("did server init");

		// Starts with build-up visuals and damage allowed; a server also sends BuildUpFX.
		SetActiveFX (false);

		// Clients only mirror visuals; speakers, mortars and patterns are created on non-client
		// instances.
		if(gc.net.IsClient)
			return;

		speakerData = EGame.i.getDatabase().getTangible<CreatureData>("DJPenguinSpeaker");

		// Speakers spawn 2 below speakerY in two banks. With pos.y = 0 they land at -18, -14, -10
		// and -6, then the 13 step after index 3 puts the rest at 7, 11, 15 and 19.
		float speakerY = scriptedEntity.pos.y - 16f;

		for(int i = 0; i < speakerList.Length; i++)
		{
			tempCreature = EGame.i.getCreatureFactory().Create(speakerData, scriptedEntity.currentWorld, scriptedEntity.pos.x - 1f, speakerY - 2f);
            tempCreature.allowAutoCleanup = false;

			if(i==3)
				speakerY += 13;
			else
				speakerY += 4;
			
			speakerList[i] = (DJPenguinSpeaker)tempCreature.script;
		}

		for(int i = 0; i < mortarList.Length; i++)
		{
			tempCreature = CreatePenguin ();
			if(tempCreature != null)
			{
				mortarList[i] = (Leaper)tempCreature.script;
				mortarList[i].aggroRange = 0;
			}
		}

		speakerPattern = GetNewSpeakerPattern ();
	}

	/// <summary>
	/// Replays a one-byte event from the server by running the same method the server ran. Those
	/// methods send only when IsServer, so nothing is echoed back.
	/// </summary>
	public override void BaseCreature_OnReceiveMessage (NetIncomingMessage msg)
	{
		DJPenEvent evnt = (DJPenEvent)msg.ReadByte();

		switch(evnt)
		{
		case DJPenEvent.BuildUpFX:
			SetActiveFX(false);
			break;
		case DJPenEvent.AttackFX:
			SetActiveFX(true);
			break;
		case DJPenEvent.StartGlowTimer:
			SetGlowTimer();
			break;
		case DJPenEvent.BlueShield:
			SetSpeakerColor(0);
			break;
		case DJPenEvent.OrangeShield:
			SetSpeakerColor(1);
			break;
		case DJPenEvent.RedShield:
			SetSpeakerColor(2);
			break;
		// Only hides the boss and stops its updates; the death sound, room flag and platform
		// changes are not run here.
		case DJPenEvent.Dead:
			UnityEngine.Debug.Log("DJ did it dead");
			djPenState = DJPenStates.Dead;
			scriptedEntity.visible = false;
			break;
		}
	}

	/// <summary>
	/// Runs visuals on every instance. On non-clients it then moves the state machine, plays a
	/// pattern step on each waveTimer tick and animates the speaker bounce.
	/// </summary>
	public override void BaseCreature_Update ()
	{
		if(!scriptedEntity.visible || djPenState == DJPenStates.Dead)
			return;

		// On expiry the shot queued by SetGlowTimer fires once, and the speaker drops back to its
		// build-up frame.
		if(centerSpeakerGlowTimer.expired())
		{
			if(firePending)
			{
				firePending=false;
				FireCenterSpeaker();
			}

			MainSpeakerAttack.visible = false;
			MainSpeakerBuildUp.visible = true;
		}

		else
		{
			MainSpeakerAttack.visible = true;
			MainSpeakerBuildUp.visible = false;
		}

		// ignoreDamage doubles as the shield-up flag set by SetActiveFX. Alpha follows the timer
		// ratio while the shield is up and its complement while it is down.
		if(scriptedEntity.ignoreDamage)
		{
			
			ShieldBlue.alpha = shieldAlphaTimer.ratio();
			ShieldOrange.alpha = shieldAlphaTimer.ratio();
			ShieldRed.alpha = shieldAlphaTimer.ratio();
		}
		else
		{
			ShieldBlue.alpha = 1f-shieldAlphaTimer.ratio();
			ShieldOrange.alpha = 1f-shieldAlphaTimer.ratio();
			ShieldRed.alpha = 1f-shieldAlphaTimer.ratio();
		}

		if(gc.net.IsClient)
			return;

		switch(djPenState)
		{
		case DJPenStates.Silent:
			// Any drop below maxHealth wakes the boss.
			if(scriptedEntity.health != scriptedEntity.maxHealth)
			{
                Placeable generator = scriptedEntity.EOSWorld.placeableLayer.getPlaceableByTag("DJPenguinGenerator");
                if (generator != null)
                    generator.SetPowered(false);
				djPenState = DJPenStates.BuildUp;
				SetActiveFX(false);

				speakerPattern = GetNewSpeakerPattern();
			}
			break;

		case DJPenStates.BuildUp:
			// Ceiling of health in tenths, compared with the remaining count. With maxHealth 1000,
			// health 900 gives (9000 + 999) / 1000, below 10, so the first Attack starts and the
			// next needs a value below 9.
			if((10 * scriptedEntity.health + (scriptedEntity.maxHealth - 1))/ scriptedEntity.maxHealth < rageModesDone)
			{
				rageModesDone--;
				djPenState = DJPenStates.Attack;
				SetActiveFX(true);
				rageTimer.set(rageTimeLength);
				speakerPattern = GetNewSpeakerPattern();
			}
			break;

		case DJPenStates.Attack:
			// When Attack ends, the boss returns to BuildUp with damage allowed and draws a
			// build-up pattern.
			if(rageTimer.expired())
			{
                PlaySound("DJPsoutOverdrive");
				djPenState = DJPenStates.BuildUp;
				rageTimer.set(postRageTimeLength);
				SetActiveFX(false);
				speakerPattern = GetNewSpeakerPattern();
			} 
			break;
		}

		if(waveTimer.expired() && djPenState != DJPenStates.Silent)
		{
			waveTimer.reset();
			int pattern = speakerPattern[speakerIndex];

			// 16384 is bit 14, which queues the center speaker shot.
			if((pattern & (1 << 14)) != 0)
				SetGlowTimer();

			for(int i = 0; i < speakerList.Length; i++)
				if((pattern & (1 << i)) != 0)
					speakerList[i].SetGlowTimer(projSpeed);

			speakerIndex++;

			// After the last step one pass is counted, so with patternRepeats 2 the steps play
			// twice before a new pattern is drawn.
			if(speakerIndex >= speakerPattern.Length)
			{
				speakerIndex = 0;
				patternRepeats--;

				if(patternRepeats == 0)
				{
					speakerPattern = GetNewSpeakerPattern();
				}
			}

			// Dead, killed or empty mortar slots are refilled once per wave tick.
			for(int i = 0; i < mortarList.Length; i++)
			{
				if(mortarList[i] == null || mortarList[i].scriptedEntity._killed || mortarList[i].scriptedEntity.health == 0)
				{
					tempCreature = CreatePenguin();
					if(tempCreature != null)
					{
						mortarList[i] = (Leaper)tempCreature.script;
						mortarList[i].aggroRange = 0;
					}
				}
			}
		}

		// After expiry the speaker returns to rest. While running, it moves left by up to 0.2
		// until ratio 0.2, then starts at +0.2 and falls 0.2 per 0.3 of ratio, crossing rest at
		// 0.5.
		if(centerSpeakerBounceTimer.expired())
			MainSpeakerAttack.pos.x = centerSpeakerX;

		else
		{
			double ratio = centerSpeakerBounceTimer.ratio();

			if(ratio < 0.2)
				MainSpeakerAttack.pos.x = centerSpeakerX - (float)(0.2 * (ratio / 0.2));
			else
				MainSpeakerAttack.pos.x = centerSpeakerX + 0.2f - (float)(0.2 * (ratio - 0.2) / 0.3);
		}

		MainSpeakerBuildUp.pos.x = MainSpeakerAttack.pos.x;
	}

	/// <summary>
	/// Picks the next pattern for the current state and also resets speakerIndex, patternRepeats,
	/// projSpeed and waveTimer. Build-up picks also refresh the shield colour through
	/// GetAdjustedWaveTime.
	/// </summary>
	int[] GetNewSpeakerPattern()
	{
		if(djPenState == DJPenStates.BuildUp)
		{
			// Next(1, 12) gives 1 to 11. A repeat of lastPattern is bumped by one, and 11 bumped
			// wraps to 0, which falls to the default case just as 11 does.
			int r = random.Next(1, 12);
			if(r == lastPattern)
			{
				r++;
				if(r > 11)
					r = 0;
			}
			lastPattern = r;
			switch(r)
			{
			case 1:
				speakerIndex = 0;
				patternRepeats = 2;
				projSpeed = 20f;
				// 60 × 3.5 = 210, so at full health a step lasts 210 / 130 ≈ 1.62; the 60 × 6.0
				// cases give 360 / 130 ≈ 2.77.
				waveTimer.set(GetAdjustedWaveTime(60f * 3.5f));
				// Mirrored speaker pairs moving outward: 16408 is 16384 + 24 (center plus bits 3
				// and 4), then 36, 66 and 129.
				return new int[]{16408, 36, 66, 129};
			case 2:
				speakerIndex = 0;
				patternRepeats = 2;
				projSpeed = 20f;
				waveTimer.set(GetAdjustedWaveTime(60f * 3.5f));
				return new int[]{129, 66, 36, 16408};
			case 3:
				speakerIndex = 0;
				patternRepeats = 4;
				projSpeed = 20f;
				waveTimer.set(GetAdjustedWaveTime(60f * 6.0f));
				return new int[]{16579, 60};
			case 4:
				speakerIndex = 0;
				patternRepeats = 4;
				projSpeed = 20f;
				waveTimer.set(GetAdjustedWaveTime(60f * 6.0f));
				return new int[]{16549, 90};
			case 5:
				speakerIndex = 0;
				patternRepeats = 4;
				projSpeed = 20f;
				waveTimer.set(GetAdjustedWaveTime(60f * 3.5f));
				// A center-only step, then 255, which sets bits 0-7 and glows all eight speakers.
				return new int[]{16384, 255};
			case 6:
				speakerIndex = 0;
				patternRepeats = 2;
				projSpeed = 20f;
				waveTimer.set(GetAdjustedWaveTime(60f * 6.0f));
				return new int[]{16435, 16384, 16588, 16384};
			case 7:
				speakerIndex = 0;
				patternRepeats = 2;
				projSpeed = 20f;
				waveTimer.set(GetAdjustedWaveTime(60f * 6.0f));
				return new int[]{16447, 16399, 16591, 16399};
			case 8:
				speakerIndex = 0;
				patternRepeats = 2;
				projSpeed = 20f;
				waveTimer.set(GetAdjustedWaveTime(60f * 6.0f));
				return new int[]{16636, 16624, 16627, 16624};
			case 9:
				speakerIndex = 0;
				patternRepeats = 1;
				projSpeed = 20f;
				waveTimer.set(GetAdjustedWaveTime(60f * 6.0f));
				return new int[]{16510, 16573, 16603, 16615, 255, 16615, 16603, 16573};
			case 10:
				speakerIndex = 0;
				patternRepeats = 2;
				projSpeed = 20f;
				waveTimer.set(GetAdjustedWaveTime(60f * 6.0f));
				return new int[]{16606, 16573, 16507, 16573};
			default:
				speakerIndex = 0;
				patternRepeats = 1;
				projSpeed = 20f;
				waveTimer.set(GetAdjustedWaveTime(60f * 3.5f));
				return new int[]{192, 48, 16384, 12, 3, 12, 16384, 48, 192};
			}
		}
		else if(djPenState == DJPenStates.Attack)
		{
			// Attack steps use a fixed 360 / 130 ≈ 2.77 and skip GetAdjustedWaveTime, so the
			// colour stays as last set.
			speakerIndex = 0;
			patternRepeats = 1;
			projSpeed = 20f;
			waveTimer.set(360.0 / 130.0);
			// Each chosen entry is subtracted from 16639 (16384 + 255: every speaker plus the
			// center). Subtracting 3 silences speakers 0 and 1; subtracting 16384 leaves 255, all
			// speakers and no center shot.
			int[] pattern = new int[]{3, 6, 12, 16384, 48, 96, 192};
			int[] returnPattern = new int[8];
			for(int i = 0; i < returnPattern.Length; i++)
			{
				// Values 0-6; a value equal to the previous one is bumped, with 7 wrapping to 0,
				// so neighbouring steps never share the same gap.
				returnPattern[i] = random.Next(0, 7);
				if(i > 0 && returnPattern[i] == returnPattern[i-1])
					returnPattern[i]++;

				if(returnPattern[i] > 6)
					returnPattern[i] = 0;
			}

			for(int i = 0; i < returnPattern.Length; i++)
				returnPattern[i] = 16639 - pattern[returnPattern[i]];

			return returnPattern;
		}

		// Any other state gets a single empty step.
		waveTimer.set(60.0 / 130.0);
		return new int[]{0};
	}

	/// <summary>
	/// Scales a beat count by health and divides by bpm. At 30% health, 360 × 100/130 × 90/130 /
	/// 130 ≈ 1.47 instead of 2.77. It also pushes the matching colour to this boss and every
	/// speaker.
	/// </summary>
	double GetAdjustedWaveTime(double t)
	{
		int color = 0;
		if( 100 * scriptedEntity.health/scriptedEntity.maxHealth < firstSpeedIncrease)
		{
			color = 1;
			t *= 100.0 / 130.0;
		}

		if(100 * scriptedEntity.health/scriptedEntity.maxHealth < secondSpeedIncrease)
		{
			color = 2;
			t *= 90.0 / 130.0;
		}

		SetSpeakerColor(color);

		for(int i = 0; i < speakerList.Length; i++)
			speakerList[i].SetShieldColor(color);

		return t / bpm;
	}

	/// <summary>
	/// Colour 0, 1 or 2 selects the visible shield and glowTime; other values change nothing. A
	/// server also sends the colour, and clients reach this method from
	/// BaseCreature_OnReceiveMessage.
	/// </summary>
	void SetSpeakerColor(int color)
	{
		switch(color)
		{
		case 0:
			glowTime = 1.5f;
			ShieldBlue.visible = true;
			ShieldOrange.visible = false;
			ShieldRed.visible = false;
			if(gc.net.IsServer)
			{
				NetOutgoingMessage msg = gc.net.CreateMessage(1);
				msg.Write((byte)DJPenEvent.BlueShield);
				
				SendMessage(msg);
			}
			break;
		case 1:
			glowTime = 1.2f;
			ShieldBlue.visible = false;
			ShieldOrange.visible = true;
			ShieldRed.visible = false;
			if(gc.net.IsServer)
			{
				NetOutgoingMessage msg = gc.net.CreateMessage(1);
				msg.Write((byte)DJPenEvent.OrangeShield);
				
				SendMessage(msg);
			}
			break;
		case 2:
			glowTime = 0.8f;
			ShieldBlue.visible = false;
			ShieldOrange.visible = false;
			ShieldRed.visible = true;
			if(gc.net.IsServer)
			{
				NetOutgoingMessage msg = gc.net.CreateMessage(1);
				msg.Write((byte)DJPenEvent.RedShield);
				
				SendMessage(msg);
			}
			break;
		}
	}

	/// <summary>
	/// A health of 0 separates a death by damage from other kills: only that path plays the death
	/// effect, saves DJPengDefeated to the room and powers the platform and generator.
	/// </summary>
	public override void onKill ()
	{
		if(scriptedEntity.health == 0)
		{
			if(sounddata_death != null)
				gc.system.sound.Play(sounddata_death, scriptedEntity.pos);

            DungeonRoom room = GetDungeonRoom();
            if (room != null)
            {
                room.customData.set("DJPengDefeated", true);
            }

            Placeable platform = scriptedEntity.EOSWorld.placeableLayer.getPlaceableByTag("DJPenguinPlatform");
            if (platform != null)
                platform.SetPowered(true);

            Placeable ventHatch = scriptedEntity.EOSWorld.placeableLayer.getPlaceableByTag("DJPenguinGenerator");
            if (ventHatch != null)
                ventHatch.SetPowered(true);

			AnimationEffect exod = new AnimationEffect(scriptedEntity.pos.x + scriptedEntity.size.x / 2f, scriptedEntity.pos.y + scriptedEntity.size.y / 2f, "AD_Effect_CreatureDeath", 160, 160, 0.066f, new int[]{0,1,2,3}, false);
			scriptedEntity.EOSWorld.spriteEffects.addEffect(EffectDepth.Entity, exod);
		}

		// Every non-client instance kills its remaining speakers and mortars, whatever the cause
		// of death.
		if(!gc.net.IsClient)
		{
			for(int i = 0; i < speakerList.Length; i++)
				if(speakerList[i] != null)
					speakerList[i].scriptedEntity.kill();

			for(int i = 0; i < mortarList.Length; i++)
				if(mortarList[i] != null)
					mortarList[i].scriptedEntity.kill();
		}

		if(soundinstance_overdrive != null)
		{
			soundinstance_overdrive.loop = false;
			soundinstance_overdrive.Stop();
			soundinstance_overdrive = null;
		}
		base.onKill ();
	}

	/// <summary>
	/// Restarts the bounce and fires two leftward shots at projSpeed, one 4 above pos and one 0.5
	/// above after the 3.5 drop, each resized to 1 × 3.
	/// </summary>
	void FireCenterSpeaker()
	{
		if(gc.net.IsClient)
			return;

		centerSpeakerBounceTimer.reset ();

		UnityEngine.Vector2 projPos = UnityEngine.Vector2.zero;
		UnityEngine.Vector2 projVel = UnityEngine.Vector2.zero;
		
		ProjectileData projData = EGame.i.getDatabase().getTangible<ProjectileData>("DJPenguinSpeakerProjectile");
		projVel = new UnityEngine.Vector2(-1f,0f);
		projPos = scriptedEntity.pos;
		projPos.x -= 1f;
		projPos.y += 4f;

		ProjectileConfig projInfo = new ProjectileConfig{
			position = projPos,
			muzzleForward = projVel,
			fireSpeed = projSpeed,
			maxLifeTime = 10f,
			brightness = 0.78f,
			lightRadius =  3f
		};
		nProjectile proj = FireProjectile(projData, projInfo);
		proj.size = new UnityEngine.Vector2(1f,3f);

		projInfo.position.y -= 3.5f;
		nProjectile proj2 = FireProjectile(projData, projInfo);
		proj2.size = new UnityEngine.Vector2(1f,3f);
	}

	public override void BaseCreature_OnFireProjectile (nProjectile projectile)
	{
		// Each projectile passed in ignores terrain and plays the shot sound if that sound loaded.
		projectile.ignoreTerrain = true;

		if(sounddata_shot != null)
			gc.system.sound.Play(sounddata_shot, scriptedEntity.pos);
	}

	/// <summary>
	/// true gives the shielded attack look: damage ignored, attack frames shown, the shield-up
	/// sound, and the overdrive loop started. false reverses these and stops the loop. Resetting
	/// shieldAlphaTimer restarts the fade that Update draws.
	/// </summary>
	void SetActiveFX(bool set)
	{
		scriptedEntity.ignoreDamage = set;
		DJPenAttack.visible = set;
		DJPenBuildUp.visible = !set;
		RedButtonAttack.visible = set;
		RedButtonBuildUp.visible = !set;
		BlueEyeAttack.visible = set;
		BlueEyeBuildUp.visible = !set;
		shieldAlphaTimer.reset();

		if(set)
		{
			if(sounddata_shieldup != null)
				gc.system.sound.Play(sounddata_shieldup, scriptedEntity.pos);

			// The null check keeps a repeated call from stacking a second loop.
			if(soundinstance_overdrive == null)
			{

				SoundData data = EGame.i.getDatabase().getTangible<SoundData>("DJPsndOverdrive");
				
				if(data != null)
				{
					soundinstance_overdrive = gc.system.sound.Play(data, scriptedEntity.pos);
					if(soundinstance_overdrive != null)
						soundinstance_overdrive.loop = true;
				}
			}
		}
		else
		{
			if(sounddata_shielddown != null)
				gc.system.sound.Play(sounddata_shielddown, scriptedEntity.pos);

			if(soundinstance_overdrive != null)
			{
				soundinstance_overdrive.loop = false;
				soundinstance_overdrive.Stop();
				soundinstance_overdrive = null;
			}
		}

		if(gc.net.IsServer)
		{
			NetOutgoingMessage msg = gc.net.CreateMessage(1);
			if(set)
				msg.Write((byte)DJPenEvent.AttackFX);
			else
				msg.Write((byte)DJPenEvent.BuildUpFX);
			
			SendMessage(msg);
		}
	}

	/// <summary>
	/// Restarts the center glow with the current glowTime and queues one shot for its expiry; a
	/// server forwards the event to clients.
	/// </summary>
	void SetGlowTimer()
	{
		centerSpeakerGlowTimer.set(glowTime);
		firePending = true;

		if(gc.net.IsServer)
		{
			NetOutgoingMessage msg = gc.net.CreateMessage(1);
			msg.Write((byte)DJPenEvent.StartGlowTimer);

			SendMessage(msg);
		}
	}

	/// <summary>
	/// Picks one of four mortar types (Next(1, 5) gives 1 to 4) and spawns it at a random x in
	/// 75-100 at y 73. It returns null if the data or creation fails, leaving the caller's slot
	/// empty.
	/// </summary>
	Creature CreatePenguin()
	{
		int r = random.Next(1,5);
		CreatureData data = EGame.i.getDatabase().getTangible<CreatureData>("DJPenguinMortar" + r);
		if(data == null)
		{
			UnityEngine.Debug.Log("no mortar data for " + r);
			return null;
		}

		var x = RandomExtensions.Range(random, 75f, 100f);

		Creature c = EGame.i.getCreatureFactory().Create(data, scriptedEntity.currentWorld, x, 73f);

		if(c == null)
		{
			UnityEngine.Debug.LogError("Problem creating mortar penguin");
			return null;
		}

		c.allowAutoCleanup = false;
		return c;
	}
}
