using Lidgren.Network;

/// <summary>
/// Base for stage scripts; every hook is a no-op until a subclass overrides it.
/// </summary>
public class PredefinedEventStageScript {

	// the goal a stage shows when its objective's data didn't load
	public const string ErrorBadObjStage = "ERROR: bad objective stage";

	public PredefinedEventStageScript () {

	}

	// when the stage is loaded
	public virtual void OnInit (PredefinedEvent evt) {

	}

	// when the stage is started
	public virtual void OnActivateStage (PredefinedEvent evt) {

	}

	// when the stage is finished
	public virtual void OnDeactivateStage (PredefinedEvent evt) {

	}

	// when the stage is sending a packet
	public virtual void OnSendStatePacket (PredefinedEvent evt, NetOutgoingMessage msg) {

	}

	// when the stage is receiving a packet
	public virtual void OnReceiveStatePacket (PredefinedEvent evt, NetIncomingMessage msg) {

	}

	/// <summary>
	/// By default the stage does not claim the marker.
	/// </summary>
	public virtual bool OnCheckMarked (PredefinedEvent evt, IEventMarker marker) {
		return false;
	}

	public virtual void OnConditional (PredefinedEvent evt) {

	}

	public virtual void OnUpdate (PredefinedEvent evt) {

	}

	public virtual void OnWake (PredefinedEvent evt, float sleepTime) {

	}

	public virtual void OnSleep (PredefinedEvent evt) {
		
	}

	public virtual void OnReceiveStageMessage (NetIncomingMessage msg) {

	}

	public virtual void OnLoad (PredefinedEvent evt, CustomData data) {

	}

	public virtual void OnSave (PredefinedEvent evt, CustomData data) {
		
	}

	public virtual void OnGameEvent (PredefinedEvent evt, PredefinedEventGameEvents gameEvt, object parameter) {

	}

	/// <summary>
	/// An empty goal is returned unless a subclass supplies one.
	/// </summary>
	public virtual string GetGoal (PredefinedEvent evt) {
		return string.Empty;
	}
}
