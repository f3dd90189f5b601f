/// <summary>
/// A tool component that deals area thermal damage around the projectile when it hits an entity or
/// terrain. It gathers nearby entities, shows a blast marker of radius 6, and damages each player
/// or creature by the rank times 1.35, truncated.
/// </summary>
[SingletonSet("ToolComponents" , "ThermalBurst" )]
public class ThermalBurst : ToolComponent {
	public ThermalBurst() : base() {
		
	}
	
	public override string[] BlackList { get { return new string[] {  }; } }
	
	public override string GetName( int rank ) {
		return "ThermalBurst";
	}
	
	public override string GetDescription( int rank ) {
		
		return "Increase thermal damage by " + (int)(rank*1.35f) +" points to all enemies in range.";
		
	}
	
	public override void OnEquipped( ToolComponentData data ) {
		this.AoEComponentPower = 1 * data.rank;
		this.AoEComponentSound = "toolFire3";
	}
	
	public override void OnDamageTarget( ToolComponentData data , nProjectile projectile , Entity target ) {
		ApplyDamage( projectile , data );
	}
	
	public override void OnCollideTerrain( ToolComponentData data , nProjectile projectile , TraceResult result ) {
		ApplyDamage( projectile , data );
		base.OnCollideTerrain( data , projectile , result );
	}
	
	public override void OnProjectileCheck( ToolComponentData data , nProjectile projectile , Entity check ) {
		base.OnProjectileCheck( data , projectile , check );
	}
	
	public void ApplyDamage( nProjectile Myprojectile, ToolComponentData Mydata ) {
		// The range query fills this fixed 64-slot buffer; slots it leaves unfilled stay null and
		// are skipped below.
		Entity[] entities = new Entity[ 64 ];
		Myprojectile.currentWorld.getEntitiesInRange( Myprojectile.pos , 6 , null , ref entities );

		// The cast throws InvalidCastException if the projectile's world is not an
		// EdgeDynamicWorld.
		BlastIndicator.SetIndicator( 6 , Myprojectile.pos.x , Myprojectile.pos.y , (EdgeDynamicWorld) Myprojectile.currentWorld , 0 , -1 );

		foreach( Entity entity in entities ) {
			if( entity == null ) continue;
			
			// Only players and creatures take damage; at rank 5 each receives 6, since 6.75
			// truncates to 6.
			if( entity.entityTypeID == EntityType.Player || entity.entityTypeID == EntityType.Creature ) {
				( (EoSEntity) entity ).receiveDamage( DamageType.Thermal , (int)(Mydata.rank*1.35f) , Mydata.owner , DamageInfo.None , true );
			}
		}
	}
}
