/// <summary>
/// A tool component that, when equipped, raises an entry of the tool's per-type damage table by the
/// rank times 1.35, and sets its power and sound. Its hits do nothing extra.
/// </summary>
[SingletonSet("ToolComponents" , "Thermal" )]
public class Thermal : ToolComponent {
	public Thermal() : base() {
		
	}
	public override string[] BlackList { get { return new string[] {  }; } }
	
	public override string GetName( int rank ) {
		return "Thermal";
	}
	
	public override string GetDescription( int rank ) {
		// The cast truncates toward zero, so rank 3 gives 4.05 and reads 4, the same amount
		// OnEquipped adds.
		return "Increase thermal damage by " + (int) ( rank * 1.35f ) +" points.";
	}
	
	public override void OnEquipped( ToolComponentData data ) {
		this.ComponentPower = 1 * data.rank;
		this.ComponentSound = "toolFire2";
		data.tool.DamageByType[2] += (int)(data.rank*1.35f);
	}
	
	public override void OnDamageTarget( ToolComponentData data , nProjectile projectile , Entity target ) {
		return;
	}
	
	public override void OnCollideTerrain( ToolComponentData data , nProjectile projectile , TraceResult result ) {
		base.OnCollideTerrain( data , projectile , result );
	}
}
