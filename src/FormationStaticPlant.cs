/*
 * Drives a single-column plant whose growth stages are animation sets and whose whole body shares
 * one health pool. It claims and registers the tiles above its anchor and switches animation when
 * it grows. It drops loot when its health runs out or when it is removed.
 */
using UnityEngine;

public class FormationStaticPlant : Formation
{
	Animation currentAnimation;
	Vector2 drawOffset;
	private AnimationSheet animSheet;
	private float scaleHeight;
	private int health;

	protected override void OnInit()
	{
		AnimationData anim = null;
		// Animation keys are one-based stage numbers stored as strings, so stage 0 uses "1".
		if (this.data.animations != null && this.data.animations.TryGetValue((this.growthStage + 1).ToString(), out anim))
		{
			this.currentAnimation = new Animation(anim);
			this.animSheet = this.currentAnimation.sheet;
		}

		this.health = this.data.boneHealth;
		if (this.host.placeable != null)
		{
			// Covers staticHeight minus one tiles, with a minimum of one, going up from the
			// anchor. For example, staticHeight 4 registers tiles y, y-1 and y-2 with indices 0 to
			// 2.
			int height = Mathf.Max(this.data.staticHeight - 1, 1);
			for (int i = 0; i < height; i++)
				RegisterFormationTile(this.host.placeable.area[0].x, this.host.placeable.area[0].y - i, i);
		}
	}

	protected override void OnApplyDamage(int index, int amount, Humanoid owner = null)
	{
		// The tile index is not used, so a hit on any tile drains the same health pool.
		this.health -= amount;

		if (this.health <= 0)
		{
			this.host.placeable.world.placeableLayer.RemovePlaceable(this.host.placeable, true);

			this.host.SpawnLoot((int)this.host.placeable.Middle.x, (int)this.host.placeable.Middle.y);
			if (owner != null && owner.entityTypeID == (int)EntityType.Player)
				((PlayerEntity)owner).Stats.AddScienceXP(this.data.grantXP);
		}
	}

	protected override void OnRemoved()
	{
		gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("{SD1639554737}"), this.host.placeable.Middle);
		this.host.SpawnLoot((int)this.host.placeable.Middle.x, (int)this.host.placeable.Middle.y);
	}

	protected override bool ValidatePlant(int x, int y, ITerrain world)
	{
		// The whole column is checked before anything is written, so a blocked column leaves the
		// terrain unchanged.
		int height = Mathf.Max(this.data.staticHeight - 1, 1);
		for (int i = 0; i < height; i++)
			if (world.GetForeground(x, y - i) != TerrainType.Empty)
				return false;

		for (int i = 0; i < height; i++)
			world.SetForeground(x, y - i, TerrainType.Formation);

		return true;
	}

	/// <summary>
	/// A plant without animations counts as fully grown, and its maximum growth is 0.
	/// </summary>
	public override bool IsFullyGrown() { return this.data.animations == null ? true : (this.data.animations.Count - 1 == this.growthStage); }
	public override int MaxGrowth() { return this.data.animations == null ? 0 : this.data.animations.Count; }

	protected override void OnWake(float sleepTime)
	{
		int height = Mathf.Max(this.data.staticHeight - 1, 1);
		for (int i = 0; i < height; i++)
			RegisterFormationTile(this.host.placeable.area[0].x, this.host.placeable.area[0].y - i, i);
	}

	protected override void OnGrew(int newStage)
	{
		AnimationData anim = null;
		if (this.data.animations.TryGetValue((this.growthStage + 1).ToString(), out anim))
		{
			this.currentAnimation = new Animation(anim);
			this.animSheet = this.currentAnimation.sheet;
		}
	}

	public override void Draw(float x, float y)
	{
		if (this.animSheet == null)
			return;

		if (this.currentAnimation != null)
		{
			float height = this.animSheet.height / gc.system.scale;
			scaleHeight = height - 1;
			drawOffset.x = 0.5f;
			drawOffset.y = 0.1f + height * 0.5f;

			this.currentAnimation.update();
			// Scale swings between 0.95 and 1.05, and the angle swings by up to 4 degrees. The
			// phase depends on position, so neighbouring plants sway out of step.
			this.currentAnimation.scaleRatio = (Mathf.Sin((Time.time + x * y + x) * 1.2f) * 0.05f) + 1.0f;
			this.currentAnimation.angle = Mathf.Cos((Time.time + x * y)) * 4;
			this.currentAnimation.pivot.y = (height / 2.0f) - 1 - (1 - this.currentAnimation.scaleRatio);
			this.currentAnimation.draw(x + drawOffset.x, y + 1, Color.white);
		}
	}
}
