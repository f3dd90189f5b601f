/// <summary>
/// Player hover action. Activation adds a hover animation to the owner. Each update then cancels
/// gravity and adds vertical friction, draining 15 energy per second. The action ends on landing,
/// on energy below 15, or on any horizontal velocity. Deactivation ends the effect and restores the
/// owner's gravity from the stats modifier.
/// </summary>
[Factory("Actions", "HoverAction")]
public class HoverAction : Action {
	private float yActivate;
	private AnimationEffect hoverEffect;
	private Timer drainRate = new Timer(1);

	public override bool OnActivate() {
		hoverEffect = new AnimationEffect(
			0.75f, //maxTime
			1,    // maxScale
			"hoverAction", // id
			128, // width
			128, // height
			0.11f, // frame rate
			new int[]{ 0, 1, 2, 3, 4, 5}, // back frame indexes
			true); // useFPS

		owner.effects.addEffect(EffectDepth.Last,hoverEffect);
		return true;
	}
	
	public override void OnUpdate () {
		if(!activated){
			return;
		}
		if(owner.standing){
			Deactivate();
			return;
		}

		// The threshold matches the per-second drain, so a drain never starts with less than 15
		// energy left.
		if(owner.energy < 15){
			Deactivate ();
			return;
		}
		if(owner.vel.x != 0){
			Deactivate();
			return;
		}
		
		owner.gravityFactor = 0;
		owner.friction.y = 20;
		
		if(drainRate.expired()){
			owner.drainEnergy(15, owner);
			drainRate.reset ();
		}
	}
	
	public override void OnDeactivate () {
		if(hoverEffect  != null){
			hoverEffect.done = true;
		}
		owner.gravityFactor  = owner.Stats.attributes[PlayerAttribute.GravityFactorModifier];
		owner.friction.y = 0;

		base.OnDeactivate ();
	}
}
