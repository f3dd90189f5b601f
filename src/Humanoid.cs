/*
 * Assembles a layered character from one animation sheet per body part, each a 10 by 8 frame grid,
 * and keeps every part on the same named sequence. LoadSettings must run first: it creates the
 * per-part dictionaries, applies gender, builds placeholder and equipped sheets, and only then
 * registers the shared sequences, since addAnim skips parts without a sheet. Aiming takes over the
 * Head part's animation, choosing its frame from the aim angle, and facing then follows the target
 * instead of the flip field. Drawing and the tool-center and muzzle helpers derive positions from
 * pos, offset and a shared centerOffset whose x sign they rewrite for the current facing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// includes data for things like character customization
/// </summary>
public class HumanoidSettings : EntitySettings {

	/// <summary>
	/// LoadSettings passes these GUIDs to Equip or SetHairColor; a null GUID leaves that slot on
	/// its empty placeholder.
	/// </summary>
	public string headGUID;
	public string hairGUID;
	public string hairColorGUID;
	public string accessoryGUID;
	/// <summary>
	/// Applied through SetGender before any part loads, so sheets come from the matching masculine
	/// or feminine folder.
	/// </summary>
	public bool isMale = true;

}

public class Humanoid : EoSEntity {

	/// <summary>
	/// Replaces the tool drawing when set: an idle loop from SetWeaponOverride or a firing sequence
	/// from FireWeaponOverride, drawn after the Head part.
	/// </summary>
	private Animation weaponOverride = null;
	private AnimationSheet weaponOverrideSheet = null;
	/// <summary>
	/// One sheet per BodyPart, indexed by the enum cast to int; the size Arm+1 makes Arm the last
	/// slot, and the other per-part arrays use the same indexing.
	/// </summary>
	protected AnimationSheet[] animSheets = new AnimationSheet[(int)BodyPart.Arm+1];

	public string headGUID = string.Empty;

	public string hairGUID = string.Empty;
	public string hairColorGUID = string.Empty;

	public string accessoryGUID = string.Empty;

	public bool aiming = false;
	public Vector2 aimVector = new Vector2(0, 0);
	public Vector2 targetPosition = new Vector2(0, 0);
	
	public float aimAngle = 0;
	public bool flip = false; // facing left/right
	/// <summary>
	/// Facing chosen by setAim from the target's side; while aiming it replaces flip in Flipped,
	/// draw and the position helpers.
	/// </summary>
	protected bool flipX = false;

	/// <summary>
	/// Last sequence passed to setAnimation; clearAim restores the Head part from it, and draw and
	/// GetToolCenter read it for climb and fly offsets.
	/// </summary>
	public string currentAnimName = string.Empty;

	Color hairColor = Color.white;

	bool male = true;

	private float weaponOverrideSpeed = 0.066f;

	public bool showHelmet = true;
	/// <summary>
	/// Copied from the equipped hair or accessory data; while the helmet is shown these suppress
	/// drawing that part.
	/// </summary>
	private bool hideHairWithHelmet = false;
	private bool hideAccessoryWithHelmet = false;

	public bool LeftTriggerDown;
	public bool RightTriggerDown;

	/// <summary>
	/// Per-part map from sequence name to Animation, filled by addAnim; setAnimation indexes it
	/// directly, so a name missing for any part throws.
	/// </summary>
	protected Dictionary<string, Animation>[] bodyParts = new Dictionary<string, Animation>[(int)BodyPart.Arm+1];
	public Animation[] currentAnims = new Animation[(int)BodyPart.Arm+1];
	/// <summary>
	/// Last sprite name per part, kept so SetGender can rebuild sheet paths; null means the part
	/// was never set.
	/// </summary>
	protected string[] partSprites = new String[(int)BodyPart.Arm+1];

	private ToolRenderer toolRenderer = new ToolRenderer();

	/// <summary>
	/// Arm shifts applied to the Head part and tool center, with x negated when flipped; the fly
	/// and walk versions apply only to the fly and climb sequences.
	/// </summary>
	private Vector2 regularArmOffset = new Vector2(-0.8f, 0);
	private Vector2 flyArmOffset = new Vector2(-0.1f, 0);
	private Vector2 walkArmOffset = new Vector2(-0.1f, -0.1f);

	/// <summary>
	/// Mutable: draw and GetToolCenter rewrite the sign of x for the current facing before using
	/// it.
	/// </summary>
	private Vector2 centerOffset = new Vector2(0.2f, 0.0f);

	public Humanoid(World world, float x, float y, EntitySettings settings) : base(world, x, y, settings) {
	

	}

	public bool IsMale { get { return male; } }
	
	public bool Flipped { 
		get { 
			bool _flip = flip;
			if (aiming) {
				_flip = flipX;
			}
			return _flip;
		}
	}

	public override void LoadSettings(EntitySettings settings) {
		base.LoadSettings(settings);

		// Throws InvalidCastException unless the settings object is a HumanoidSettings.
		HumanoidSettings humanoidSettings = (HumanoidSettings)settings;

		// The dictionaries must exist before addAnim stores sequences in them below.
		for (int i = 0; i <= (int)BodyPart.Arm; i++) {
			bodyParts[i] = new Dictionary<string, Animation>();
		}

		// do this before we load body parts to ensure we get the correct spritesheet
		SetGender(humanoidSettings.isMale);

		// Empty sprite names give Head, Hair and Accessory a sheet even when nothing is equipped,
		// since addAnim needs a sheet per part.
		SetBodyPart(BodyPart.Head, "");
		SetBodyPart(BodyPart.Hair, "");
		SetBodyPart(BodyPart.Accessory, "");

		if (humanoidSettings.headGUID != null) {
			Equip(humanoidSettings.headGUID);
		}
		if (humanoidSettings.hairGUID != null) {
			Equip(humanoidSettings.hairGUID);
		}
		if (humanoidSettings.hairColorGUID != null) {
			SetHairColor(humanoidSettings.hairColorGUID);
		}
		if (humanoidSettings.accessoryGUID != null) { 
			Equip(humanoidSettings.accessoryGUID);
		}

		// The remaining parts get the literal sprite name "null" so their sheets exist before the
		// animations are registered.
		SetBodyPart(BodyPart.Helmet, "null");
		SetBodyPart(BodyPart.Back, "null");
		SetBodyPart(BodyPart.Arm, "null");
		SetBodyPart(BodyPart.Chest, "null");
		SetBodyPart(BodyPart.Legs, "null");

		// spritesheet: 10x8 
		addAnim("stand",	0.1f, Animation.ToFrom(0, 10), false);
		// Each call registers the sequence for every part that has a sheet by now; the last
		// argument flags sequences that setAnimation rewinds on each start, here hurt and melee.
		addAnim("walk",		0.066f, Animation.ToFrom(11, 22), false);
		addAnim("boost",	0.066f, Animation.ToFrom(23, 28), false);
		addAnim("hurt",		0.066f, Animation.ToFrom(29, 39), true);
		addAnim("dead",		0.1f, Animation.ToFrom(40, 40), false);
		addAnim("fly",		0.066f, Animation.ToFrom(41, 52), false);
		addAnim("climb",	0.066f, Animation.ToFrom(53, 64), false);
		// climbDown plays the climb frames in reverse, 64 down to 53.
		addAnim("climbDown",0.066f, new int[] { 64, 63, 62, 61, 60, 59, 58, 57, 56, 55, 54, 53 }, false);
		addAnim("duck",		0.055f, Animation.ToFrom(65, 76), false);
		addAnim("melee",	0.066f, Animation.ToFrom(77, 80), true);

		// offset enters every draw and tool position calculation, and size.x shifts the point
		// setAim compares the target against.
		offset = new Vector2(-0.7f, -1.0f);
		size = new Vector2(1.1f, 2.75f);		
	}

	public ToolRenderer getToolRenderer() {
		return this.toolRenderer;
	}

	public virtual void Equip(uint uniqueID) {
		BodyPartData data = EGame.i.getDatabase().getTangible<BodyPartData>(uniqueID);
		Equip(data);
	}

	public virtual void Equip(string tangibleGUID) {
		BodyPartData data = EGame.i.getDatabase().getTangible<BodyPartData>(tangibleGUID);
		Equip(data);
	}

	/// <summary>
	/// Null data is ignored. Hair and Accessory data must be CustomizationData or the cast throws,
	/// and a Chest sprite is also applied to Arm.
	/// </summary>
	public virtual void Equip(BodyPartData data) {
		if (data == null) return;
		BodyPart part = data.bodyPart;

		SetBodyPart(part, data.sprite);

		if (part == BodyPart.Hair) {
			CustomizationData hair = (CustomizationData)data;

			hideHairWithHelmet = hair.hideWithHelmet;
		} else if (part == BodyPart.Accessory) {
			CustomizationData accessory = (CustomizationData)data;

			hideAccessoryWithHelmet = accessory.hideWithHelmet;
		} else if (part == BodyPart.Chest) {
			SetBodyPart(BodyPart.Arm, data.sprite);
		}

		// Only these three customization slots record their GUID; other parts keep just the sprite
		// in partSprites.
		switch (part) {
			case BodyPart.Head:
				this.headGUID = data.guid;
				break;
			case BodyPart.Hair:
				this.hairGUID = data.guid;
				break;
			case BodyPart.Accessory:
				this.accessoryGUID = data.guid;
				break;
		}

	}

	public void SetHairColor(string guid) {
		HairColorData data = EGame.i.getDatabase().getTangible<HairColorData>(guid);
		SetHairColor(data);
	}

	/// <summary>
	/// Null data is ignored. hairColor reaches the hair sheet only when SetBodyPart first creates
	/// it, and through the tint draw passes for the Hair part.
	/// </summary>
	public void SetHairColor(HairColorData data) {
		if (data == null) {
			return;
		}

		this.hairColor = new Color(data.hue, data.saturation, data.value);
		this.hairColorGUID = data.guid;
	}

	/// <summary>
	/// Builds a resource path from part, sprite and gender, creates the part's sheet on first use,
	/// then repoints and reloads its image. Example: Chest with sprite "Plate" on a female gives
	/// Sprites/entities/body/masculine/bodyparts/plate/Chest_female.
	/// </summary>
	public void SetBodyPart(BodyPart part, string sprite) {
		partSprites[(int)part] = sprite;
		string template = string.Empty;

		// back, head, or base spritesheets
		if (part >= BodyPart.Chest || part == BodyPart.Back || part == BodyPart.Head) {
			template = "Sprites/entities/body/masculine/bodyparts/" + sprite.ToLower() + "/" + part;

			if (part == BodyPart.Chest || part == BodyPart.Legs) {
				template += (male ? "_male" : "_female");
			}
		} else if (part == BodyPart.Accessory) {
			// Accessory paths use the sprite name unchanged, with no part or gender segment.
			template = "Sprites/entities/body/masculine/bodyparts/" + sprite;
		} else {
			// Remaining parts, Hair among them, split by gender into masculine and feminine
			// subfolders.
			string subfolder = (male ? "masculine" : "feminine");

			template = "Sprites/entities/body/" + part + "/" + subfolder + "/" + sprite;
		}

		// The sheet is created once per part and reused; later calls only swap its image path, so
		// the 96 by 128 size and hair tint are fixed at creation.
		if (animSheets[(int)part] == null) {
			animSheets[(int)part] = new AnimationSheet(template, 96, 128, "Humanoid");
			if (part == BodyPart.Hair) {
				animSheets[(int)part].image.color = hairColor;
			}
		}

		animSheets[(int)part].image.path = template;
		// loaded is cleared before loading the new path; the callback sizes one cell as a tenth of
		// the image width and an eighth of its height.
		animSheets[(int)part].image.loaded = false;
		animSheets[(int)part].image.load((path, successful) => {
			animSheets[(int)part].width = animSheets[(int)part].image.width / (10);
			animSheets[(int)part].height = animSheets[(int)part].image.height / (8);
		});
	}

	/// <summary>
	/// Returns early when unchanged, so the first call with the default true does nothing;
	/// otherwise every part with a recorded sprite is rebuilt in the new folder.
	/// </summary>
	public void SetGender(bool isMale) {
		if (isMale == this.male) {
			return;
		}
		
		this.male = isMale;
		// update all body parts to be in the correct folder
		for (int i = 0; i <= (int)BodyPart.Arm; i++) {
			if (partSprites[i] == null) {
				continue;
			}
			SetBodyPart((BodyPart)i, partSprites[i]);
		}
	}

	/// <summary>
	/// Registers the sequence for every part with a sheet, logging an error for each part without
	/// one, and makes it current for any part that had none; returns null, not a created animation.
	/// </summary>
	public override Animation addAnim(string name, float frameTime, int[] sequence, bool stop) {

		for (int i = 0; i < (int)BodyPart.Arm + 1; i++) {
			
			if (animSheets[i] == null) {
				Debug.LogError("Could not find AnimationSheet for anim: " + name + "[" + (BodyPart)i);
				continue;
			}
			
			Animation anim = new Animation(animSheets[i], frameTime, sequence, stop);

			// A repeated name overwrites the earlier sequence for that part.
			bodyParts[i][name] = anim;

			if (currentAnims[i] == null) {
				currentAnims[i] = anim;
			}
		}
		
		return null;
	}

	/// <summary>
	/// While aiming, except for melee, the Head part is put on walk and left there, because setAim
	/// chooses its frame from the walk sequence.
	/// </summary>
	public override void setAnimation(string anim) {
		// our current animation is an aiming animation but we don't need one.. (melee animations are left alone)
		if (aiming && anim != "melee") {
			currentAnims[(int)BodyPart.Head] = bodyParts[(int)BodyPart.Head]["walk"];
		}
		for (int i = 0; i < (int)BodyPart.Arm + 1; i++) {
			// if aiming and its a body animation, dont change to the walking animation lol
			if (aiming && i == (int)BodyPart.Head && anim != "melee") {
				continue; // all aim tool animation sequences are based off the walking sequence
			}
			// Throws KeyNotFoundException if any part lacks this sequence, for instance when
			// addAnim skipped it for a missing sheet.
			if (bodyParts[i][anim].stop) {
				bodyParts[i][anim].rewind();
			}
			currentAnims[i] = bodyParts[i][anim];
		}

		// Recorded even while aiming so clearAim can later switch the Head part to it.
		this.currentAnimName = anim;
	}

	public override void update() {
		base.update();

		for (int i = 0; i < (int)BodyPart.Arm + 1; i++) {
			if (currentAnims[i] != null) {
				currentAnims[i].update();
			}
		}
		
		if (weaponOverride != null) {
			weaponOverride.update();
		}
	}

	/// <summary>
	/// Draws the first effect layer, then parts in enum order, then the last layer; the tool or
	/// override is drawn right after the Head part, so later parts cover it.
	/// </summary>
	public override void draw() {
		GL.Color(this.color);
		bool flip_ = this.flip;
		if (aiming) {
			flip_ = flipX;
		}

		this.effects.flipped = flip_;
		this.effects.objectSpaceOffset = pos + new Vector2(0.5f, 0.0f);
		this.effects.draw(EffectDepth.First);

		for (int i = 0; i < currentAnims.Length; i++) {

			BodyPart currentPart = (BodyPart)i;

			// A hidden helmet skips only the helmet; a shown one also skips hair and accessory
			// when their data asks to be hidden.
			if (currentPart == BodyPart.Helmet && !showHelmet) {
				continue;
			}

			if (showHelmet) {
				if (currentPart == BodyPart.Hair && hideHairWithHelmet) {
					continue;
				}
				if (currentPart == BodyPart.Accessory && hideAccessoryWithHelmet) {
					continue;
				}
			}

			// centerOffset.x becomes +0.2 when flipped and -0.2 otherwise; flipped parts also
			// shift 0.3 further left.
			if (flip_) {
				centerOffset.x = Mathf.Abs(centerOffset.x);
			} else {
				centerOffset.x = -Mathf.Abs(centerOffset.x);
			}
			float xDifference = this.pos.x + centerOffset.x - this.offset.x;
			float yDifference = this.pos.y + centerOffset.y - this.offset.y;
			if (flip_) {
				xDifference -= 0.3f;
			}
			currentAnims[i].flipX = flip_;

			if (currentPart == BodyPart.Head) {
				// only offset our head if we are not holding a weapon
				if (toolRenderer.IsPartVisible()) {
					// With regularArmOffset.x at -0.8 this adds 0.8 facing right and subtracts 0.8
					// when flipped.
					xDifference -= (flip_ ? -regularArmOffset.x : regularArmOffset.x);
				}

				// recoil tran
				float xRecoil =  -toolRenderer.recoilDistance * Mathf.Cos(Mathf.Deg2Rad * Mathf.Abs(rotation))
					* (1.0f - Mathf.Clamp(toolRenderer.recoilTimer.ratio(), 0, 1));
				// Recoil follows the tool's rotation and fades as recoilTimer's ratio goes from 0
				// to 1. Example: recoilDistance 0.2, rotation 0, ratio 0.5 gives xRecoil -0.1 and
				// yRecoil 0.
				float yRecoil =  toolRenderer.recoilDistance * Mathf.Sin(Mathf.Deg2Rad * Mathf.Abs(rotation))
					* (1.0f - Mathf.Clamp(toolRenderer.recoilTimer.ratio(), 0, 1));

				// Both components are mirrored when flipped, and the vertical one again for
				// rotations strictly between 0 and 90 degrees.
				if (flip_) {
					xRecoil = -xRecoil;
					yRecoil = -yRecoil;
				}

				// flip recoil for front aim
				if (rotation > 0 && rotation < 90) {
					yRecoil = -yRecoil;
				}

				// correct hand positions for flying/walking
				if (currentAnimName == "climbDown" || currentAnimName == "climb") {
					// Climbing sequences shift by walkArmOffset and fly by flyArmOffset, x
					// mirrored for facing; other sequences get no extra shift.
					xDifference -= (flip_ ? -walkArmOffset.x : walkArmOffset.x);
					yDifference -= walkArmOffset.y;
				} else if (currentAnimName == "fly") {
					xDifference -= (flip_ ? -flyArmOffset.x : flyArmOffset.x);
					yDifference -= flyArmOffset.y;
				} 

				xDifference += xRecoil;
				yDifference += yRecoil;
			}

			// animations might become null if we are not aiming anymore, this is a stop-gap :)
			if (currentAnims[i] != null) {
				// During a damage flash the material color is red with zero alpha for this draw
				// only and reset to Color.clear right after.
				if (this.IsDamageFlash()) {
					if (currentAnims[i] != null && currentAnims[i].sheet.image != null && currentAnims[i].sheet.image.material != null) {
						currentAnims[i].sheet.image.material.color = new Color(1.0f, 0.0f, 0.0f, 0.0f);
					}
				}
				// Hair is tinted with hairColor; every other part uses the entity color.
				currentAnims[i].draw(xDifference, yDifference, (currentPart == BodyPart.Hair ? hairColor : color));
				if (this.IsDamageFlash()) {
					if (currentAnims[i] != null && currentAnims[i].sheet.image != null && currentAnims[i].sheet.image.material != null) {
						currentAnims[i].sheet.image.material.color = Color.clear;
					}
				}
			}

			if (currentPart == BodyPart.Head) {
				// The override keeps the x from above, recoil included, moved half a unit toward
				// the facing side; its y is rebuilt as base y + 0.1 - 0.75, ignoring recoil and
				// fly shifts.
				if (weaponOverride != null) {
					weaponOverride.flipX = flip_;
					yDifference = this.pos.y + centerOffset.y - this.offset.y - walkArmOffset.y - 0.75f;
					xDifference += (flip_ ? -0.5f : 0.5f);
					weaponOverride.draw(xDifference, yDifference, Color.white);
					GL.Color(this.color);
				} else {
					toolRenderer.draw(xDifference, yDifference, aimAngle, flip_);
					GL.Color(this.color);
				}

			}

			if (currentPart == BodyPart.Hair) {
				GL.Color(this.color);
			}
		}

		this.effects.draw(EffectDepth.Last);
	}

	/// <summary>
	/// The pivot depends on aimAngle, so the direction is measured from the pivot of the previous
	/// aim before the new angle is set.
	/// </summary>
	public void setAim(Vector2 newTarget) {
		targetPosition = newTarget;
		Vector2 dir = newTarget - GetWeaponPivot();
		setAim(Mathf.Atan2(dir.y, dir.x));
	}

	/// <summary>
	/// Takes radians. flipX is set when the target lies left of pos.x + size.x, and the Head part's
	/// walk sequence moves to a frame from 0 to 11 across a 180-degree arc.
	/// </summary>
	public void setAim(float aim) {
		flipX = (targetPosition.x < this.pos.x + this.size.x);

		aimAngle = aim * Mathf.Rad2Deg;

		float angle = 0.0f;

		if (!flipX) {
			angle = 180.0f - Mathf.Abs(aimAngle - 90);
		} else {
			if (aimAngle < 0) {
				angle = Mathf.Abs(aimAngle + 90);
			} else {
				angle = Mathf.Abs(aimAngle - 270);
			}
		}

		// Example: aimAngle 45 facing right gives angle 180 - |45 - 90| = 135 and frame floor(135
		// / 180 * 11) = 8; flipped with aimAngle -45 gives angle 45 and frame 2.
		int frame = Mathf.FloorToInt(((angle / 180.0f) * 11));
		// Only the first aim switches the Head part to walk; later calls just move its frame.
		if (!this.aiming) {
			currentAnims[(int)BodyPart.Head] = bodyParts[(int)BodyPart.Head]["walk"];
		}
		currentAnims[(int)BodyPart.Head].gotoFrame(frame);
		
		this.aiming = true;
	}

	/// <summary>
	/// No-op unless aiming; returns the Head part to currentAnimName's sequence without rewinding,
	/// and facing to flip.
	/// </summary>
	public void clearAim() {
		if (this.aiming == false) {
			return;
		}

		this.currentAnims[(int)BodyPart.Head] = this.bodyParts[(int)BodyPart.Head][currentAnimName];
		this.aiming = false;
		this.flipX = false;
	}

	/// <summary>
	/// A null sheet removes the override so draw uses the tool renderer. Otherwise the idle loop
	/// plays frames 0 to 4, and firing frame time becomes fireRate / 6 capped at 0.066: 0.3 gives
	/// 0.05, 0.6 gives 0.066.
	/// </summary>
	public void SetWeaponOverride(AnimationSheet animSheet, float fireRate) {
		weaponOverrideSheet = animSheet;
		if (weaponOverrideSheet != null) {
			weaponOverrideSpeed = Mathf.Min(fireRate/6.0f, 0.066f);
			weaponOverride = new Animation(weaponOverrideSheet, 0.066f, new int[]{0, 1, 2, 3, 4 }, false);
		} else {
			weaponOverride = null;
		}
	}

	public void FireWeaponOverride(OnFrame OnOverrideFrame) {
		if (weaponOverrideSheet == null) {
			return;
		}
		// Six frames, so an uncapped sequence spans one fireRate; the callback attaches to this
		// new animation only.
		weaponOverride = new Animation(weaponOverrideSheet, weaponOverrideSpeed, new int[]{5, 6, 7, 8, 9, 0 }, false);
		weaponOverride.onFrame += OnOverrideFrame;
	}

	/// <summary>
	/// Matches draw's Head position without recoil but always includes the arm offset; the flipped
	/// branch folds in draw's extra 0.3, so x shifts +0.8 facing right and -1.1 flipped.
	/// </summary>
	public Vector2 GetToolCenter()
	{
		bool flip_ = this.flip;
		if (aiming) {
			flip_ = flipX;
		}
		// update our centerOffset accordingly for front/back facing tool holding
		if (flip_) {
			centerOffset.x = Mathf.Abs(centerOffset.x);
		} else {
			centerOffset.x = -Mathf.Abs(centerOffset.x);
		}

		float xDifference = this.pos.x + centerOffset.x - this.offset.x;
		float yDifference =	this.pos.y + centerOffset.y - this.offset.y;

		xDifference -= (flip_ ? -(regularArmOffset.x - 0.3f) : regularArmOffset.x);

		if (currentAnimName == "climbDown" || currentAnimName == "climb") {
			xDifference -= (flip_ ? -walkArmOffset.x : walkArmOffset.x);
			yDifference -= walkArmOffset.y;
		} else if (currentAnimName == "fly") {
			xDifference -= (flip_ ? -flyArmOffset.x : flyArmOffset.x);
			yDifference -= flyArmOffset.y;
		} 
		
		return new Vector2(xDifference, yDifference);
	}

	/// <summary>
	/// The tool offset, x mirrored when flipped, is added to the tool center, then the muzzle point
	/// rotated by aimAngle, or by aimAngle - 180 with x mirrored when flipped.
	/// </summary>
	public virtual Vector2 GetMuzzlePosition()
	{
		bool flip_ = this.flip;
		if (aiming) {
			flip_ = flipX;
		}
		
		// center offset for aiming direction
		Vector2 pivot = GetToolCenter();
		Vector2 local = toolRenderer.muzzle;
		float offsetX = toolRenderer.offset.x;
		float offsetY = toolRenderer.offset.y;
		
		float aim = this.aimAngle;

		if (flip_) {
			aim -= 180;
			offsetX = -offsetX;
			local.x = -local.x;
		}
		
		Vector2 barrelOrigin = pivot + new Vector2(offsetX, offsetY);
		
		Quaternion angleaxis = Quaternion.Euler(0, 0, aim);
		local = angleaxis * local;

		barrelOrigin = local + barrelOrigin;
		return barrelOrigin;
	}

	/// <summary>
	/// Same construction as GetMuzzlePosition, starting from the tool renderer's ejector point.
	/// </summary>
	public virtual Vector2 GetEjectorPosition()
	{
		bool flip_ = this.flip;
		if (aiming) {
			flip_ = flipX;
		}
		
		// center offset for aiming direction
		Vector2 pivot = GetToolCenter();
		Vector2 local = toolRenderer.ejector;
		float offsetX = toolRenderer.offset.x;
		float offsetY = toolRenderer.offset.y;
		
		float aim = this.aimAngle;
		
		if (flip_) {
			aim -= 180;
			offsetX = -offsetX;
			local.x = -local.x;
		}
		
		Vector2 barrelOrigin = pivot + new Vector2(offsetX, offsetY);
		
		Quaternion angleaxis = Quaternion.Euler(0, 0, aim);
		local = angleaxis * local;

		barrelOrigin = local + barrelOrigin;
		return barrelOrigin;
	}

	/// <summary>
	/// Mirrors muzzle y when flipped, negates muzzle x plus tool pivot x, rotates by aimAngle
	/// without the flipped 180-degree adjustment, then adds the tool's y offset after rotation.
	/// </summary>
	public virtual Vector2 GetWeaponPivot()
	{
		bool flip_ = this.flip;
		if (aiming) {
			flip_ = flipX;
		}
		
		// center offset for aiming direction
		Vector2 pivot = GetToolCenter();

		Vector2 local = toolRenderer.muzzle;
		if (flip_) {
			local.y = -local.y;
		}
		local.x = -(local.x + toolRenderer.pivot.x);

		float aim = this.aimAngle;
		
		Quaternion angleaxis = Quaternion.Euler(0, 0, aim);
		local = angleaxis * local;
		local.y += toolRenderer.offset.y;

		pivot = local + pivot;
		return pivot;
	}

	/// <summary>
	/// Like GetMuzzlePosition, with newOffset added to the muzzle point before mirroring and
	/// rotation.
	/// </summary>
	public virtual Vector2 GetExtraMuzzlePosition(Vector2 newOffset) {
		bool flip_ = this.flip;
		if (aiming) {
			flip_ = flipX;
		}
		// center offset for aiming direction
		Vector2 pivot = GetToolCenter();

		Vector2 local = toolRenderer.muzzle + newOffset;
		float offsetX = toolRenderer.offset.x;
		float offsetY = toolRenderer.offset.y;

		float aim = this.aimAngle;
		
		if (flip_) {
			aim -= 180;
			offsetX = -offsetX;
			local.x = -local.x;
		}

		Vector2 barrelOrigin = pivot + new Vector2(offsetX, offsetY);

		Quaternion angleaxis = Quaternion.Euler(0, 0, aim);
		local = angleaxis * local;
		
		barrelOrigin = local + barrelOrigin;
		return barrelOrigin;
	}

	public override void drawGizmos() {
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(GetWeaponPivot() + GetMuzzleForward(), 0.5f);
		
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(GetMuzzlePosition(), 0.5f);

		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere(GetMuzzlePosition() + GetMuzzleForward(), 0.5f);

		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(GetEjectorPosition(), 0.5f);

		base.drawGizmos();
	}

	/// <summary>
	/// Unit direction from the weapon pivot to the last target given to setAim(Vector2); Unity
	/// yields a zero vector when they coincide.
	/// </summary>
	public virtual Vector2 GetMuzzleForward() {
		Vector2 weaponPivot = GetWeaponPivot();
        return (targetPosition - weaponPivot).normalized;
	}

	public virtual Vector2 GetTargetPosition() {
		return Vector2.zero;
	}

	public virtual Vector2 GetAimingPosition() {
		return Vector2.zero;
	}

    /// <summary>
    /// Both packet hooks only forward to the base class.
    /// </summary>
    public override void CreatePacket(SubjectEvent eventType, NetworkEvent evt) {
        base.CreatePacket(eventType, evt);
    }

    public override void ReceivePacket(SubjectEvent eventType, NetworkEvent evt) {
        base.ReceivePacket(eventType, evt);
    }

}
