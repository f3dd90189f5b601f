/*
 * Draws a player figure floating inside a stasis pod, with bubble effects and a looping water
 * sound. Up to eight customization images are indexed by the byte value of their BodyPart, and
 * Equip fills both the image and the customization slot for a part. Update spawns one-shot bubbles
 * on a timer and mutes the loop while hidden. Draw layers the glass, the bobbing parts, the
 * helmet, the body, the bubbles and finally the pod.
 */
using UnityEngine;
using System;

public class StasisPlayer : Entity
{
	protected Image[] partImages = new Image[8];

	protected CustomizationData[] partCustomization = new CustomizationData[8];

	protected HairColorData hairColorData;

	private Image maleBody;

	private Image femaleBody;

	private Image pod;

	private Image glass;

	private Image helmet;

	public bool showHelm;

	public bool IsMale;

	private SoundInstance backgroundLoop;

	/// <summary>
	/// Each time this 0.4 second timer expires, update spawns one extra non-looping bubble effect
	/// and restarts the timer.
	/// </summary>
	private Timer timer = new Timer(0.4f);

	private System.Random random = new System.Random();
	
	private SpriteEffectManager spriteEffects = new SpriteEffectManager();

	private AnimationEffect bubbles;

	public StasisPlayer (World world, float x, float y, EntitySettings settings) : base(world, x, y, settings)
	{
		for(int i = 0; i < this.partImages.Length; i++)
		{
			this.partImages[i] = new Image();
		}

		this.maleBody = new Image("Images/Entities/StasisPod/playerM");
		this.femaleBody = new Image("Images/Entities/StasisPod/playerF");
		this.pod = new Image("Images/Entities/StasisPod/pod");
		this.glass = new Image("Images/Entities/StasisPod/glass");
		this.helmet = new Image("Images/Entities/StasisPod/helmet");
		this.backgroundLoop = gc.system.sound.Play2D("Audio/Sounds/ENTITY/noFlowerWater", 1f); 
		this.backgroundLoop.loop = true;

		// This looping bubble effect is persistent; draw moves it every frame so it follows the
		// bobbing body.
		this.bubbles = new AnimationEffect(this.pos.x + 1.8f, this.pos.y, "Images/Entities/StasisPod/bubbles", 32, 64, 0.11f, new int[]{0, 1, 2, 3, 4, 5}, true);

		this.spriteEffects.addEffect(EffectDepth.Last, this.bubbles);
	}

	public override void kill ()
	{
		// Stops the sound loop started in the constructor so it does not keep playing after the
		// entity is killed.
		this.backgroundLoop.Stop();
	}

	private void DoBubbles()
	{
		// Each extra bubble is offset randomly from pos, by -2 to 4 on x and 4 to 5 on y.
		AnimationEffect effect = new AnimationEffect(this.pos.x + random.Range(-2f, 4f), this.pos.y + random.Range(4f, 5f), "Images/Entities/StasisPod/bubbles", 32, 64, 0.11f, new int[]{0, 1, 2, 3, 4, 5}, false);

		this.spriteEffects.addEffect(EffectDepth.Last, effect);
	}

	public string GetCustomizationGUID(BodyPart part)
	{
		CustomizationData data;

		// A part that has never been equipped has a null slot, so the method returns an empty
		// string instead of a guid.
		data = this.partCustomization[(int)((byte)part)];

		if(data == null)
		{
			return string.Empty;
		}

		return data.guid;
	}

	public override void LoadSettings (EntitySettings settings)
	{
		base.LoadSettings (settings);

		this.collides = Collides.Never;
		this.mask = CollisionType.None;
		this.checkAgaints = CollisionType.None;
	}

	public void Equip(CustomizationData customization)
	{
		// For a male, a non-accessory part with sprite "S" resolves to
		// "Images/Entities/StasisPod/<part>/MalePiece/S". Accessories skip the gender folder, so
		// IsMale must be set before Equip is called.
		string spritePath = "Images/Entities/StasisPod/" + customization.bodyPart + "/";

		if(customization.bodyPart != BodyPart.Accessory)
			spritePath += (this.IsMale ? "MalePiece/" : "FemalePiece/") + customization.sprite;
		else
			spritePath += customization.sprite;

		partImages[(int)((byte)customization.bodyPart)].path = spritePath;
		// The image is reloaded after its path changes; draw skips it until it reports loaded and
		// not failed.
		partImages[(int)((byte)customization.bodyPart)].reload();
		
		partCustomization[(int)((byte)customization.bodyPart)] = customization;
	}

	public void SetHairColor(HairColorData hairColorData)
	{
		this.hairColorData = hairColorData;
		// The stored hue, saturation and value fields are passed directly into Color to tint the
		// part image in slot 3.
		partImages[3].color = new Color(hairColorData.hue, hairColorData.saturation, hairColorData.value);
	}

	public void OverrideHairColor(float hue, float saturation, float value)
	{
		// Only the tint changes here, so getHairColorGUID still reports the guid from the last
		// SetHairColor call.
		partImages[3].color = new Color(hue, saturation, value);
	}

	public string getHairColorGUID()
	{
		if(this.hairColorData == null)
		{
			return string.Empty;
		}

		return this.hairColorData.guid;
	}

	public override void update()
	{
		if(this.timer.expired())
		{
			this.DoBubbles();
			this.timer.reset();
		}

		this.spriteEffects.update();

		// The loop keeps playing while hidden; only its volume drops to 0.
		backgroundLoop.Volume = visible?1:0;

		base.update ();
	}

	public override void draw ()
	{
		// Nothing is drawn while a popup dialog is open.
		if(PopupDialogUI.IsOpen()) return;

		// The glass and the pod share this fixed offset and do not bob.
		Vector2 offsetGlass = new Vector2(-3.5f, -3);

		GL.Begin(GL.QUADS);
		this.glass.material.SetPass(0);
		this.glass.draw(pos.x + offsetGlass.x, pos.y + offsetGlass.y, 0, 0, 1.0f);
		GL.End();

		// Each axis stays within ±0.1 units of pos. At time 0 the offset is (0.1, 0).
		Vector2 offset = new Vector2(Mathf.Cos(Time.time / 2) / 2f, Mathf.Sin(Time.time) / 2f) * 0.2f;

		for(int i = 0; i < this.partImages.Length; i++)
		{
			if(this.partImages[i].material == null)
			{
				continue;
			}

			if((this.partImages[i].failed || !this.partImages[i].loaded))
			{
				continue;
			}

			// Parts flagged hideWithHelmet are left out while the helmet is shown.
			if(this.showHelm && this.partCustomization[i].hideWithHelmet)
			{
				continue;
			}

			// Each part is tinted by its own color, and GL is reset to white afterwards so that
			// later quads are not tinted.
			GL.Color(this.partImages[i].color);
			GL.Begin(GL.QUADS);
			this.partImages[i].material.SetPass(0);
			this.partImages[i].draw(pos.x + offset.x, pos.y + offset.y, 0, 0, 1.0f);
			GL.End();
			GL.Color(Color.white);
		}

		if(this.showHelm)
		{
			GL.Begin(GL.QUADS);
			this.helmet.material.SetPass(0);
			this.helmet.draw(pos.x + offset.x, pos.y + offset.y, 0, 0, 1.0f);
			GL.End();
		}

		if(IsMale)
		{
			GL.Begin(GL.QUADS);
			this.maleBody.material.SetPass(0);
			this.maleBody.draw(pos.x + offset.x, pos.y + offset.y, 0, 0, 1.0f);
			GL.End();
		}
		else
		{
			GL.Begin(GL.QUADS);
			this.femaleBody.material.SetPass(0);
			this.femaleBody.draw(pos.x + offset.x, pos.y + offset.y, 0, 0, 1.0f);
			GL.End();
		}

		// The bubbles sit 1.8 units right of pos and 0.1 units up, plus the bob offset.
		this.bubbles.pos.x = this.pos.x + 1.8f + offset.x;
		this.bubbles.pos.y = this.pos.y + offset.y + 0.1f;

		this.spriteEffects.draw(EffectDepth.Last);

		GL.Begin(GL.QUADS);
		this.pod.material.SetPass(0);
		// The pod is drawn last, after everything else.
		this.pod.draw(pos.x + offsetGlass.x, pos.y + offsetGlass.y, 0, 0, 1.0f);
		GL.End();
	}
}
