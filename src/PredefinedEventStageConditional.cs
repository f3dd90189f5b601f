/*
 * Base class for stage conditions: every hook is an empty virtual method for subclasses to
 * override, and GetCondition returns an empty string unless overridden.
 */
using Lidgren.Network;
using LitJson;

public class PredefinedEventStageConditional {

	public PredefinedEventStageConditional () {
		// do nothing
	}

	public virtual void OnInit (PredefinedEvent evt) {
	}

	public virtual void OnUpdate (PredefinedEvent evt) {
	}

	public virtual void OnWake (PredefinedEvent evt, float sleepTime) {
	}

	public virtual void OnSleep (PredefinedEvent evt) {
	}
	
	public virtual void OnSendStatePacket (PredefinedEvent evt, NetOutgoingMessage msg) {

	}

	public virtual void OnReceiveStatePacket (PredefinedEvent evt, NetIncomingMessage msg) {

	}

	public virtual void OnGameEvent (PredefinedEvent evt, PredefinedEventGameEvents gameEvt, object parameter) {
		
	}

	public virtual string GetCondition (PredefinedEvent evt) {
		return string.Empty;
	}

}
