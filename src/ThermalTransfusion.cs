/// <summary>
/// A tool component whose hits deal the rank times 1.35 in thermal damage to the target. It then
/// heals the owner by whatever ResistDamage returns for that same amount.
/// </summary>
[SingletonSet("ToolComponents" , "ThermalTransfusion" )]
public class ThermalTransfusion : ToolComponent {
	public ThermalTransfusion() : base() {
		
	}
	public override string[] BlackList { get { return new string[] {  }; } }
	public override string GetName( int rank ) {
		return "ThermalTransfusion";
	}


	public override string GetDescription( int rank ) {
		return "Every shot hit will transfuse " + (int)(rank*1.35f) + " thermal damage bypassing all armor.";
	}
	
	public override void OnEquipped( ToolComponentData data ) {
		this.ComponentPower = 1 * data.rank;
		this.ComponentSound = "toolFire4";
	}
	
	public override void OnDamageTarget( ToolComponentData data , nProjectile projectile , Entity target ) {
		(  (EoSEntity) target ).receiveDamage( DamageType.Thermal , (int)(data.rank*1.35f) , data.owner , DamageInfo.None , true );
		int healAmount = target.ResistDamage( DamageType.Thermal , (int)(data.rank*1.35f) );
		data.owner.receiveHeal( healAmount , data.owner );
	}
}
