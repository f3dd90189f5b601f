using UnityEngine;

public class VentIdle : FState<BaseCreature>
{
	const float MAX_WALL_TIME = 2.0f;
	public static VentIdle i = new VentIdle();
    public void doEnter(FSM<BaseCreature> fsm, VolcanicVent entity)
	{
		//After landing wait for 0.5 - 10s and and then fire of a burst
        entity.fireTimer.set(BaseCreature.rand.Range(0.5f, 10f));

		
	}

// Use this for update
    public void doExecute(FSM<BaseCreature> fsm, VolcanicVent entity)
	{

        // Each shot re-arms the timer with a new random delay between 0.5 and 10 seconds, so
        // bursts come at irregular times.
        if (entity.fireTimer.expired())
        {
            entity.Fire();
            entity.fireTimer.set(BaseCreature.rand.Range(0.5f, 10f));

        }

    }

	
}
