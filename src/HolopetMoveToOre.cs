/*
 * Drives a holopet through a fixed ore-guiding routine that is advanced once per update.
 * Activation only works from the idle CleanState. It scans the surrounding square for the most
 * valuable ore in mostValuable and then shuttles the pet ore → owner → ore → owner → ore before
 * going idle. If no listed ore is found, the pet instead circles the owner for about three
 * seconds.
 */
using UnityEngine;

[Factory("Holopets", "MoveToOre")]
public class HolopetMoveToOre : ScriptedEntityBehaviour {
	private Holopet pet;

	private enum dt{
		CleanState,
		FindOre,
		MoveToOre,
		MoveToPlayer,
		MoveToOre2,
		MoveToPlayer2,
		MoveToOre3,
		CircleState
	}

	private dt currentState;

	private int maxRange = 40;
	private Vector2 destination = Vector2.zero;

	/// <summary>
	/// Ordered from least to most valuable, so a higher index means a better find.
	/// </summary>
	private TerrainType[] mostValuable;
	private int valueIndex;

	private double circleStartTime;

	public override void init() {
		pet = (Holopet)scriptedEntity;
		currentState = dt.CleanState;

		mostValuable = new TerrainType[]{ 
			TerrainType.Aluminum,
			TerrainType.Uranium,
			TerrainType.Titanium,
			TerrainType.Radium,
			TerrainType.Promethium,
			TerrainType.Chromium,
			TerrainType.DarkMatter
		};
	}
	
	
	/// <summary>
	/// Linear search. Returns -1 for terrain not in the list, which can never beat a found ore.
	/// </summary>
	private int GetTTIndex(TerrainType tt){
		for(int i = 0; i < mostValuable.Length; i++){
			if(mostValuable[i]==tt){
				return i;
			}
		}
		return -1;
	}

	public override void update() {
		switch(currentState){
			case dt.CleanState:
				//idle state
				pet.AutoMove =true;
				pet.ignoreTerrain = true;
				pet.vel = Vector2.zero;
			break;
			case dt.FindOre:
				Point start = new Point((int)pet.pos.x - maxRange, (int)pet.pos.y - maxRange);
				destination = Vector2.zero;
				valueIndex = 0;

				TerrainType tt;

				
				// Scans an 80x80 tile square from pet-40 to pet+39 on each axis. Because the test
				// uses >=, ties go to the last tile scanned, which has the highest x and then the
				// highest y.
				for(int x = start.x; x < start.x + maxRange*2; x++){
					for(int y = start.y; y < start.y + maxRange*2; y++){
						tt = pet.EOSWorld.GetForeground (x, y);
							
						if(GetTTIndex(tt) >= valueIndex){
							valueIndex = GetTTIndex(tt);
							destination.x = x;
							destination.y = y;
						}
					}
				}

				// (0,0) means no ore was found, so the pet circles instead.
				if(destination.x == 0 && destination.y == 0){
					currentState = dt.CircleState;
					circleStartTime = gc.system.Time;
					break;
				}else{
					// Offsets the destination to the tile's center.
					destination.x+=0.5f;
					destination.y+=0.5f;
				}

				currentState = dt.MoveToOre;
			break;
			case dt.MoveToOre:
				pet.AutoMove = false;
				pet.ignoreTerrain = true;
				// Moves at a fixed speed of 10 and counts as arrived within 2 units. The owner
				// legs aim at the owner's center.
				pet.vel = (destination - pet.pos).normalized * 10;
				
				if(Vector2.Distance(destination, pet.pos) < 2){
					currentState = dt.MoveToPlayer;
				}
			break;
			case dt.MoveToPlayer:
				pet.AutoMove = false;
				pet.ignoreTerrain = true;
				pet.vel = ((pet.owner.pos + pet.owner.size/2) - pet.pos).normalized * 10;
				
				if(Vector2.Distance((pet.owner.pos + pet.owner.size/2), pet.pos) < 2){
					currentState = dt.MoveToOre2;
				}
			break;
			case dt.MoveToOre2:
				pet.AutoMove = false;
				pet.ignoreTerrain = true;
				pet.vel = (destination - pet.pos).normalized * 10;
				
				if(Vector2.Distance(destination, pet.pos) < 2){
					currentState = dt.MoveToPlayer2;
				}
			break;
			case dt.MoveToPlayer2:
				pet.AutoMove = false;
				pet.ignoreTerrain = true;
				pet.vel = ((pet.owner.pos + pet.owner.size/2) - pet.pos).normalized * 10;
				
				if(Vector2.Distance((pet.owner.pos + pet.owner.size/2), pet.pos) < 2){
					currentState = dt.MoveToOre3;
				}
			break;	
			case dt.MoveToOre3:
				pet.AutoMove = false;
				pet.ignoreTerrain = true;
				pet.vel = (destination - pet.pos).normalized * 10;
				
				if(Vector2.Distance(destination, pet.pos) < 2){
					currentState = dt.CleanState;
				}
			break;	
			case dt.CircleState:
				pet.AutoMove = false;
				float timePassed = (float)(gc.system.Time - circleStartTime);

				if(timePassed > 3){
					currentState = dt.CleanState;
				}

				Vector2 circlerDirection = new Vector2(0, 4);

				// Radius 4 around the owner's center, starting directly below at 180 degrees and
				// making a full turn every 2 s. For example, t=0.5 s gives 270 degrees, to the
				// owner's right. Position is set directly rather than through velocity.
				destination = Quaternion.Euler(0, 0, 360*timePassed/2 + 180) * circlerDirection;
				destination += (pet.owner.pos + pet.owner.size/2);
				pet.pos = destination;
				break;
		}
	}

	public override void OnActivated(PlayerEntity activator) {
		if(currentState == dt.CleanState){
			currentState = dt.FindOre;
		}
	}
}
