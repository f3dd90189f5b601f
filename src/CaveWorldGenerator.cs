/*
 * Builds a cave world by first filling the whole grid with Unobtainium, then random-walking a rock
 * tunnel from near the centre until it gets within 100 tiles of an edge. The recorded path is then
 * replayed step by step to carve tunnels, ore veins, egg chambers and pop-can placeables. After
 * that a start room is emptied and floored, and an exit portal is created there.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[Factory("WorldGenerators","CaveWorld")]
public class CaveWorldGenerator : AlternateWorldGenerator
{

    private Vector2 position;
	private Vector2 moveDirection = new Vector2(1,0);

    System.Random random = new System.Random(); 

	public override void DoProcess (object userData)
	{
		for(int x=0;x<width;x++)
		{
            for (int y = 0; y < height; y++)
            {
				// The terrain array is indexed [y, x].
				terrain[y,x].foreground = TerrainType.Unobtainium;
				terrain[y,x].background = TerrainType.Unobtainium;
			}
		}
		
		Vector2 middle = new Vector2(498,504);
		// The walk starts 9 tiles right of the start room centre at (498,504).
		position = middle + new Vector2(9,0);
		
		Queue<Vector2> turns = new Queue<Vector2>();//prev dirs
		Queue<Vector2> positions = new Queue<Vector2>();//prev pos

		while(true){

            // Each step writes rock into a roughly 16 by 16 square around the walker; the later
            // carving passes work inside this rock.
            for (int x = (int)position.x - 8; x < (position.x + 8); x++)
            {
                for (int y = (int)position.y - 8; y < (position.y + 8); y++)
                {
                    terrain[y,x].foreground = TerrainType.Rock;
                }

            }

			positions.Enqueue(position);
						
			position+=moveDirection;
			// Jitters the heading by up to 0.2 per axis and renormalizes, so every step moves
			// exactly one unit.
			moveDirection.x += random.Range(-0.2f,0.2f);
            moveDirection.y += random.Range(-0.2f, 0.2f);
            //normalize

			moveDirection.Normalize();
            
			turns.Enqueue(moveDirection);
            // The path and heading queues stay the same length because both are enqueued on every
            // step before this exit check.
            if (position.x > width - 100 || position.x <= 100 || position.y > height - 100 || position.y <= 100)
            {
                break;
            }
		}
		
		//start
		for(int x=495;x<506;x++)
            for (int y = 495; y < 505; y++)
            {
				terrain[y,x].foreground  = TerrainType.Empty;
			}
		
		
		int tick = 0;
		int hull = 0;
		
		while(positions.Count != 0)
		{
			Vector2 pos = positions.Dequeue();
			Vector2 dir = turns.Dequeue();
			
			// A chamber needs an 80% roll, an expired cooldown and a near-horizontal heading, and
			// the cooldown then resets to 50 to 79 path steps.
			if ( random.NextDouble() > 0.2 && hull <= 0 && Mathf.Abs(dir.y ) < 0.2f)
			{
				Sculpt.TileEmpier((int)pos.x , (int)pos.y + 10, 12, 12, 0f, -1f, true);
				Sculpt.ClearSquare((int)pos.x,(int)pos.y + 10, 5, 5, TerrainType.StructureAluminum, TerrainType.StructureAluminum);//shell position must be accurate
                AddPlaceable("AlienEgg", new Point((int)pos.x, (int)pos.y+14), false);
				
				hull = random.Next(50,80);
			}
			else{
				if(random.NextDouble() > 0.9 && terrain[(int)pos.y , (int)pos.x].foreground == TerrainType.Empty)
				{

                    Sculpt.TileRunner((int)pos.x + random.Next(-20,20), (int)pos.y + random.Next(-20,20), 6d, 6, (random.NextDouble() > 0.5) ? TerrainType.Aluminum : TerrainType.Titanium, false, 0f, 0f, TileState.None, WorldInfoTag.PlanetoidTop);
                    
				}
				Sculpt.TileEmpier((int)pos.x, (int)pos.y, 6, 6, 0f, 0f, true);
                tick++;
				// A pop can is placed every 30 ordinary tunnel steps.
				if (tick == 30)
				{
                    AddPlaceable("VesperPopCan", new Point((int)pos.x, (int)pos.y), false);
					tick = 0;
				}

			}
			hull--;
		}

        AddPlaceable("VesperPopCan", new Point(500, 499), false);
		
		// Seals row 505 under the start room as a floor.
		for(int x=495;x<506;x++)
        {
			terrain[505,x].foreground  = TerrainType.Unobtainium;
		}
		
		
		//finish

        createExitPortal(userData, 498, 504);
	}

    /// <summary>
    /// Collapse time is chosen between 180 and 249 inclusive, since Next excludes its upper bound.
    /// </summary>
    public override float TimeTillCollapse()
    {
        return random.Next(180, 250);
    }

    public override System.Collections.Generic.List<string> getSpawners()
    {
        return new System.Collections.Generic.List<string>() { "bugSpawner", "bhvrSpawner" };
    }
}
