/*
 * Base class for scripted quest behaviour, where every hook is a virtual no-op that a subclass
 * such as QuestTutorial10 overrides. By default a craft is allowed and no event marker is marked.
 * customData is the keyed store a subclass reads and writes, as QuestTutorial10 does for its
 * progress stage.
 */
using Jurassic;
using Jurassic.Library;
using UnityEngine;
using Lidgren.Network;

public class QuestScript
{
    public CustomData customData;

    public virtual void OnUpdate(Quest quest) { }
    public virtual void OnAbort(Quest quest) { }
    public virtual void OnCompleted(Quest quest) { }
    public virtual void OnAdded(Quest quest) { }
    public virtual void OnLoaded(Quest quest) { }
    public virtual void OnSave(Quest quest) { }
    public virtual void OnStateChange(Quest quest, QuestState oldState, QuestState newState) { }

    public virtual bool OnValidateCraft(Quest quest, SchematicData data, int count) { return true; }

    public virtual void OnReceiveMessage(Quest quest, NetIncomingMessage msg) { }

    public virtual void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter) { }

    public virtual bool OnCheckMarked(Quest quest, IEventMarker marker) { return false; }


}
