/// <summary>
/// Repairs the placeable the owner is standing on. Activation records that placeable's middle tile
/// and stops the pet's automatic movement. Then, once per second, update parks the pet on the
/// placeable and, unless running as a network client, applies "regenAmount" repair. The target is
/// released and auto-move resumes when the placeable is gone or back to full health. A target of
/// (0,0) means there is nothing to repair.
/// </summary>
[Factory("Holopets", "Repair")]
public class HolopetRepair : ScriptedEntityBehaviour {
	private Holopet pet;

	private Point repairTarget = new Point();
	private Timer repairTimer = new Timer(1f);

	public override void init() {
		pet = (Holopet)scriptedEntity;
	}

	public override void update() {
		if(pet.EOSWorld == null){
			return;
		}
		
		if(!repairTimer.expired()){
			return;
		}
		// The timer restarts every second even when idle.
		repairTimer.reset();

		if(repairTarget.x == 0 && repairTarget.y == 0){
			return;
		}
		
		Placeable p = pet.EOSWorld.GetPlaceable(repairTarget.x, repairTarget.y);
		
		if(p == null){
			pet.AutoMove = true;
			repairTarget.x = 0;
			repairTarget.y = 0;
			return;
		}
		pet.pos = p.Middle;

		if(!gc.net.IsClient){
			int cycleDamage = pet.holopetData.GetCustomInt("regenAmount");

			p.receiveRepair(cycleDamage, pet.owner, true);
		}

		if(p.health == p.maxHealth){
			pet.AutoMove = true;
			repairTarget.x = 0;
			repairTarget.y = 0;
		}
	}

	public override void OnActivated(PlayerEntity activator) {
		if(pet.EOSWorld == null){
			return;
		}
		
		Placeable p = pet.EOSWorld.GetPlaceable((int)pet.owner.pos.x,(int)pet.owner.pos.y);

		if(p == null){
			return;
		}
		
		repairTarget.x = (int)p.Middle.x;
		repairTarget.y = (int)p.Middle.y;
		pet.AutoMove = false;
	}
}
