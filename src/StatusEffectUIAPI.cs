/*
 * Turns status-effect update events into UI events: Added and Update both send a full
 * AddStatusEffect payload, Removed sends only the guid, and each TriggerEvent call is wrapped in a
 * delegate passed to ThreadEvents.Main.
 */
using Coherent.UI.Binding;

public class StatusEffectUIAPI
{
    public StatusEffectUIAPI()
    {
    }

    public static void Bind()
    {
    }

    public static void onStatusEffectUpdated(StatusEffectUpdateEvent evt, StatusEffect effect)
    {
        switch (evt) {

            case StatusEffectUpdateEvent.Added:
            case StatusEffectUpdateEvent.Update:
                AddStatusEffect(effect);
                break;
            case StatusEffectUpdateEvent.Removed:
                RemoveStatusEffect(effect.data.guid);
                break;
        }
    }

    public static void AddStatusEffect(StatusEffect effect)
    {
        ElementLayout layout = new ElementLayout();
        
        layout.AddParagraph(effect.data.desc);

        // The properties are read here rather than when the delegate runs, so the delegate sends
        // the values as they stood at this call.
        StatusEffectInfo info = new StatusEffectInfo {
            guid = effect.data.guid,
            icon = effect.data.icon,
            stacks = effect.Stacks,
            lifeTime = effect.LifeTime,
            tooltip = layout.GetInfoObject()
        };

        ThreadEvents.Main(delegate
        {
            UIManager.v.TriggerEvent("AddStatusEffect", info);
        });
    }

    public static void RemoveStatusEffect(string guid)
    {
        ThreadEvents.Main(delegate
        {
            UIManager.v.TriggerEvent("RemoveStatusEffect", guid); 
        }); 
    }
}
