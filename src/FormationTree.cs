/*
 * Models a tree as a chain of chunks built from the base up: a single sapling chunk at stage 0,
 * otherwise a stump, then stage minus one logs, then a top. Each chunk has its own health.
 * Breaking the base removes the whole placeable, while breaking a higher chunk cuts everything
 * above it, marks the tree broken and stops further growth. The tile height for each stage drives
 * terrain claims, growth checks and the registered tile indices that damage is mapped back
 * through. The broken flag is saved, so a reloaded tree rebuilds with a collapsed top.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FormationTree : Formation
{
	private bool broken;
	private LinkedList<FormationChunk> treeParts = new LinkedList<FormationChunk>();
	private Timer particleDrop = new Timer(3);

	protected override void OnInit()
	{
		CalculateTreeParts(growthStage);
	}

	public override bool IsFullyGrown() { return this.growthStage == MaxGrowth(); }
	public override int MaxGrowth() { return this.data.maxGrowth; }

	protected override void OnGrew(int newStage)
	{
		CalculateTreeParts(newStage);
		Save(this.host.placeable.customData);
	}

	protected override void OnWake(float sleepTime)
	{
		CalculateFormationTiles();
	}

	public override void OnSave(CustomData customData)
	{
		customData.set("broken", this.broken);
	}

	public override void OnLoad(FormationHost host, CustomData customData)
	{
		customData.get("broken", out this.broken);
	}

	protected override void OnApplyDamage(int index, int amount, Humanoid owner = null)
	{
		int growthIndex;
		LinkedListNode<FormationChunk> chunk = GetChunkFromTileIndex(index, out growthIndex);
		if (chunk == null)
		{
			UnityEngine.Debug.LogError("Couldn't resolve point " + index + " to chunk for tree with growth " + this.growthStage);
			return;
		}

		chunk.Value.health -= amount;
		if (chunk.Value.health <= 0)
		{
			// The first chunk is the stump or sapling, so losing it fells the whole tree.
			if (chunk == this.treeParts.First)
			{
				host.placeable.world.placeableLayer.RemovePlaceable(this.host.placeable, true);

				int i = 0;
				for (LinkedListNode<FormationChunk> current = this.treeParts.First; current != null; current = current.Next)
				{
					// Loot and debris are spaced two tiles apart per chunk up the trunk.
					int offset = i * 2;
					this.host.SpawnLoot(this.host.placeable.area[0].x, this.host.placeable.area[0].y - offset);
					FormationHost.SpawnDebrisParticles(this.host.placeable.area[0].x, this.host.placeable.area[0].y - offset, 20, 4, this);
					i++;
				}
			}
			else
			{
				int i = 0;
				// Removes every chunk above the hit one. For example, if a four-chunk tree is hit
				// on its second chunk, the third and fourth are removed and growthStage becomes 1,
				// so the chunk count still equals stage plus one.
				while (chunk.Next != null)
				{
					int offset = (growthIndex + i) * 2;
					this.host.SpawnLoot(this.host.placeable.area[0].x, this.host.placeable.area[0].y - offset);
					FormationHost.SpawnDebrisParticles(this.host.placeable.area[0].x, this.host.placeable.area[0].y - offset, 20, 4, this);
					i++;
					this.treeParts.Remove(chunk.Next);
				}

				this.broken = true;
				chunk.Value.ClearImages();
				chunk.Value.AddImage(new Image(App.RESOURCES + this.data.sprite + "/top/collapsed"));
				this.growthStage = growthIndex;
				Save(this.host.placeable.customData);
				CalculateFormationTiles();
			}

			if(owner != null && owner.entityTypeID == (int)EntityType.Player)
				((PlayerEntity)owner).Stats.AddScienceXP(this.data.grantXP);
		}
	}

	protected override void OnRemoved()
	{		gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("{SD1639554580}"), this.host.placeable.GetPosition());
	}

	/// <summary>
	/// Walks the chunks from the base, adding up their tile heights until the total passes the
	/// index. With stump 2, log 2 and top 4 on a stage 2 tree, index 3 gives the log and a
	/// growthIndex of 1.
	/// </summary>
	private LinkedListNode<FormationChunk> GetChunkFromTileIndex(int index, out int growthIndex)
	{
		growthIndex = 0;
		int tileIndex = 0;
		LinkedListNode<FormationChunk> chunk = this.treeParts.First;
		while (chunk != null)
		{
			if (this.growthStage == 0)
				tileIndex += this.data.saplingHeight;
			else if (chunk == treeParts.Last)
				tileIndex += this.data.topHeight;
			else if (chunk == treeParts.First)
				tileIndex += this.data.stumpHeight;
			else
				tileIndex += this.data.logHeight;

			if (tileIndex > index)
				return chunk;

			chunk = chunk.Next;
			growthIndex++;
		}

		return null;
	}

	protected override bool ValidatePlant(int x, int y, ITerrain world)
	{
		int height = GetTileHeightFromGrowth(this.growthStage);
		for (int i = 0; i < height; i++)
			if (world.GetForeground(x, y - i) != TerrainType.Empty)
				return false;

		for (int i = 0; i < height; i++)
			world.SetForeground(x, y - i, TerrainType.Formation);

		return true;
	}

	protected override bool OnTryGrow()
	{
		if (this.broken)
			return false;

		int x = host.placeable.area[0].x;
		int y = host.placeable.area[0].y;

		int currentHeight = GetTileHeightFromGrowth(this.growthStage);
		int toGrowHeight = GetTileHeightFromGrowth(this.growthStage + 1);
		// If the next stage adds no height, the tree cannot grow.
		if (currentHeight == toGrowHeight)
			return false;

		for (int i = currentHeight; i < toGrowHeight; i++)
		{
			TerrainType foreground = this.host.placeable.world.GetForeground(this.host.placeable.area[0].x, this.host.placeable.area[0].y - i);

			if (foreground != TerrainType.Empty)
				return false;
		}

		return true;
	}

	/// <summary>
	/// Stage 0 is saplingHeight minus one. Stage n is stump + log*(n-1) + top, so stump 2, log 2
	/// and top 4 at stage 3 give 10 tiles.
	/// </summary>
	public int GetTileHeightFromGrowth(int growth)
	{
		int height = 0;
		if (growth == 0)
		{
			height += this.data.saplingHeight;
			height--; //hack
		}
		else
		{
			height += this.data.stumpHeight;
			height += this.data.logHeight * (growth - 1);
			height += this.data.topHeight;
		}

		return height;
	}

	private void CalculateFormationTiles()
	{
		// Unregistering first keeps the tile map in step with the tree when it shrinks after a
		// cut.
		UnregisterFormationTiles();

		int height = GetTileHeightFromGrowth(this.growthStage);
		for (int i = 0; i < height; i++)
			RegisterFormationTile(this.host.placeable.area[0].x, this.host.placeable.area[0].y - i, i);
	}

	private void CalculateTreeParts(int stage)
	{
		//if first time sapling
		if (this.treeParts.Count == 0 && stage == 0)
		{
			FormationChunk sapling = new FormationChunk
			{
				health = this.data.boneHealth
			};

			sapling.AddImage(new Image(App.RESOURCES + this.data.sprite + "/sapling/" + random.Range(0, this.data.saplings)));

			this.treeParts.AddLast(sapling);

			if (this.host.placeable != null)
				CalculateFormationTiles();

			return;
		}

		//we already have a tree of the correct size
		if (this.treeParts.Count - 1 == stage)
			return;

		//we have a sapling and are growing
		if (this.treeParts.Count <= 1)
		{
			if (this.treeParts.Count != 0)
				this.treeParts.RemoveFirst();

			FormationChunk stump = new FormationChunk
			{
				health = this.data.boneHealth
			};
			FormationChunk top = new FormationChunk
			{
				health = this.data.boneHealth
			};

			stump.AddImage(new Image(App.RESOURCES + this.data.sprite + "/stumps/" + random.Range(0, this.data.stumps)));

			// A tree loaded as broken is rebuilt with the collapsed top image.
			if (!this.broken)
			{
				top.AddImage(new Image(App.RESOURCES + this.data.sprite + "/tops/body" + random.Range(0, this.data.tops)));
				top.AddImage(new Image(App.RESOURCES + this.data.sprite + "/tops/leaves" + random.Range(0, this.data.tops)));
			}
			else
			{
				top.AddImage(new Image(App.RESOURCES + this.data.sprite + "/top/collapsed"));
			}

			this.treeParts.AddLast(stump);
			this.treeParts.AddLast(top);
		}

		// The count here includes the stump and the top, and the loop adds one fewer log than this
		// difference. For example, growing a fresh tree straight to stage 3 from two chunks adds
		// two logs, giving four chunks.
		int logsToAdd = stage - (this.treeParts.Count - 2);
		for (int i = 0; i < logsToAdd - 1; i++)
		{
			FormationChunk log = new FormationChunk
			{
				health = this.data.boneHealth
			};

			log.AddImage(new Image(App.RESOURCES + this.data.sprite + "/logs/no-roots/vanilla" + random.Range(0, this.data.logs)));

			if (random.NextDouble() > 0.5)
			{
				int branchIndex = random.Range(0, this.data.branches);
				log.AddImage(new Image(App.RESOURCES + this.data.sprite + "/logs/branches/leaves" + branchIndex));
				log.AddImage(new Image(App.RESOURCES + this.data.sprite + "/logs/branches/vanilla" + branchIndex));
			}

			// Logs are inserted just below the top, so the top chunk always stays last.
			this.treeParts.AddBefore(this.treeParts.Last, log);
		}

		if (this.host.placeable != null)
			CalculateFormationTiles();
	}

	public override void Draw(float x, float y)
	{
		Vector2 drawPos = new Vector2(x, y);
		float angle = -90;

		// Both operands are integers, so this is a whole number. A maximum of 6 at stage 2 gives
		// 2, which makes the wind amplitude 0.3 degrees.
		float minSide = this.MaxGrowth() / (this.growthStage + 1);
		float wind = Mathf.Cos(Time.time + x * y) * (minSide * 0.15f);
		for (LinkedListNode<FormationChunk> chunk = this.treeParts.First; chunk != null; chunk = chunk.Next)
		{
			chunk.Value.Draw(drawPos.x + 0.5f, drawPos.y + 1, angle + 90);

			wind += 0.01f;
			// Wind builds up along the chain, so higher chunks lean further. Each chunk is drawn
			// two units further along the current heading, starting straight up at -90 degrees.
			angle += wind;
			drawPos += new Vector2(Mathf.Cos((angle) * Mathf.Deg2Rad), Mathf.Sin((angle) * Mathf.Deg2Rad)) * 2;

			if (chunk.Next == null && !this.broken)
			{
				if (this.particleDrop.expired())
				{
					FormationHost.SpawnDebrisParticles((int)drawPos.x, (int)drawPos.y + 3, 1, 8, this);
					// An unbroken tree drops one debris particle from its top each time the timer
					// expires, then rearms the timer with a random value from 3 to 5.
					this.particleDrop.set(random.Next(3, 6));
				}
			}
		}
	}
}
