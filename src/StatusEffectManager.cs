/*
 * Holds up to four positive, four negative and four gear status effects for one entity in fixed
 * slot arrays, where null marks a free slot. ApplyEffect settles a new effect by gear replacement,
 * stacking, reapplying, overriding a same-category effect of lower or equal priority, or taking
 * the first free slot. RemoveEffect drops one stack or the whole effect, and both methods notify
 * the held effects and raise onStatusEffectUpdated. SetReady stores the owner that CreateEffect
 * passes to new effects, so it must run before applying effects and again after Load. Load reads
 * the layout that Flush writes.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;

public class StatusEffectManager
{
    /// <summary>
    /// Raised through FireEvent with Added, Removed or Update; gear effects added through
    /// ApplyEffect raise no Added, though removing one raises Removed.
    /// </summary>
    public event OnStatusEffectUpdated onStatusEffectUpdated;

    public const int MAX_POSITIVE_EFFECTS = 4;
    public const int MAX_NEGITIVE_EFFECTS = 4;
    public const int MAX_GEAR_EFFECTS = 4;

    private EoSEntity owner;

    private StatusEffect[] positiveEffects = new StatusEffect[MAX_POSITIVE_EFFECTS];
    private StatusEffect[] negitiveEffects = new StatusEffect[MAX_NEGITIVE_EFFECTS];
    private StatusEffect[] gearEffects = new StatusEffect[MAX_GEAR_EFFECTS];

    /// <summary>
    /// Builds a new list on each call in positive, negative, then gear order, skipping empty slots;
    /// a manager with no effects yields an empty list, not null.
    /// </summary>
    public List<StatusEffect> getAllActiveEffects()
    {
        List<StatusEffect> effects = new List<StatusEffect>();

        foreach (StatusEffect positive in this.positiveEffects)
        {
            if (positive == null)
                continue;

            effects.Add(positive);
        }

        foreach (StatusEffect negitive in this.negitiveEffects)
        {
            if (negitive == null)
                continue;

            effects.Add(negitive);
        }

        foreach (StatusEffect gear in this.gearEffects)
        {
            if (gear == null)
                continue;

            effects.Add(gear);
        }

        return effects;
    }

    /// <summary>
    /// Stores the owner and calls Ready on every held effect, gear included; a manager returned by
    /// Load has no owner until this runs.
    /// </summary>
    public void SetReady(EoSEntity owner)
    {
        this.owner = owner;
        for (int i = 0; i < MAX_POSITIVE_EFFECTS; i++)
        {
            if (positiveEffects[i] == null) continue;
            positiveEffects[i].Ready(owner);
        }
        for (int i = 0; i < MAX_NEGITIVE_EFFECTS; i++)
        {
            if (negitiveEffects[i] == null) continue;
            negitiveEffects[i].Ready(owner);
        }
        for (int i = 0; i < MAX_GEAR_EFFECTS; i++)
        {
            if (gearEffects[i] == null) continue;
            gearEffects[i].Ready(owner);
        }
    }

    /// <summary>
    /// Returns the raw slot, null when free; an index outside 0..3 throws IndexOutOfRangeException,
    /// and the same holds for the two getters below.
    /// </summary>
    public StatusEffect GetPositiveEffect(int index)
    {
        return positiveEffects[index];
    }

    public StatusEffect GetNegitiveEffect(int index)
    {
        return negitiveEffects[index];
    }

    public StatusEffect GetGearEffect(int index)
    {
        // ApplyEffect indexes this array by the armor's gear slot cast to int.
        return gearEffects[index];
    }

    /// <summary>
    /// Ticks each held effect once per call: positive slots, then negative, then gear.
    /// </summary>
    public void update()
    {
        for (int i = 0; i < MAX_POSITIVE_EFFECTS; i++)
        {
            if (positiveEffects[i] == null) continue;
            positiveEffects[i].Update();
        }
        for (int i = 0; i < MAX_NEGITIVE_EFFECTS; i++)
        {
            if (negitiveEffects[i] == null) continue;
            negitiveEffects[i].Update();
        }
        for (int i = 0; i < MAX_GEAR_EFFECTS; i++)
        {
            if (gearEffects[i] == null) continue;
            gearEffects[i].Update();
        }
    }

    /// <summary>
    /// Reads one guid string per slot, four positive and then four negative, matching Flush. An
    /// empty guid leaves the slot null; otherwise StatusEffect.Load consumes that effect's own data
    /// before the next guid is read. Gear slots stay empty.
    /// </summary>
    public static StatusEffectManager Load(BinaryReader reader)
    {   
        StatusEffectManager manager = new StatusEffectManager();

        for (int i = 0; i < MAX_POSITIVE_EFFECTS; i++)
        {
            string effectGUID = reader.ReadString();
            if (effectGUID == string.Empty)
                continue;

            manager.positiveEffects[i] = StatusEffect.Load(effectGUID, reader);
        }

        for (int i = 0; i < MAX_NEGITIVE_EFFECTS; i++)
        {
            string effectGUID = reader.ReadString();
            if (effectGUID == string.Empty)
                continue;

            manager.negitiveEffects[i] = StatusEffect.Load(effectGUID, reader);
        }
      

        return manager;
    }

    /// <summary>
    /// For each of the eight positive and negative slots in order, writes either an empty string or
    /// the guid followed by the effect's own Flush data; e.g. with only positive slot 1 filled:
    /// empty, guid plus data, then six empties.
    /// </summary>
    public void Flush(BinaryWriter writer)
    {
        for (int i = 0; i < MAX_POSITIVE_EFFECTS; i++)
        {
            if(this.positiveEffects[i] == null)
            {
                writer.Write(string.Empty);
            }
            else
            {
                writer.Write(this.positiveEffects[i].data.guid);
                this.positiveEffects[i].Flush(writer);
            }
        }
        for (int i = 0; i < MAX_NEGITIVE_EFFECTS; i++) 
        {
            if (this.negitiveEffects[i] == null)
            {
                writer.Write(string.Empty);
            }
            else
            {
                writer.Write(this.negitiveEffects[i].data.guid);
                this.negitiveEffects[i].Flush(writer);
            }
        }
    }

    /// <summary>
    /// Returns the first effect with this guid, positive slots before negative, or null; gear slots
    /// are not searched, so ApplyEffect's stacking and reapply cases only find positive and
    /// negative effects.
    /// </summary>
    public StatusEffect getEffect(string effectGUID)
    {
        for (int i = 0; i < MAX_POSITIVE_EFFECTS; i++)
        {
            if (positiveEffects[i] == null) continue;
            if (positiveEffects[i].data.guid == effectGUID)
                return positiveEffects[i];
        }
        for (int i = 0; i < MAX_NEGITIVE_EFFECTS; i++)
        {
            if (negitiveEffects[i] == null) continue;
            if (negitiveEffects[i].data.guid == effectGUID)
                return negitiveEffects[i];
        }

        return null;
    }

    /// <summary>
    /// Callers store the new effect in its slot before calling this, so the new effect is also told
    /// about itself.
    /// </summary>
    private void InformAddedEffect(StatusEffect effect)
    {
        for (int i = 0; i < MAX_POSITIVE_EFFECTS; i++)
        {
            if (positiveEffects[i] == null) continue;
            positiveEffects[i].OnOwnerReceiveEffect(effect);
        }
        for (int i = 0; i < MAX_NEGITIVE_EFFECTS; i++)
        {
            if (negitiveEffects[i] == null) continue;
            negitiveEffects[i].OnOwnerReceiveEffect(effect);
        }
    }

    /// <summary>
    /// Called while the removed effect is still in its slot, so it also receives
    /// OnOwnerRemoveEffect before the slot is cleared.
    /// </summary>
    private void InformRemovedEffect(StatusEffect effect)
    {
        for (int i = 0; i < MAX_POSITIVE_EFFECTS; i++)
        {
            if (positiveEffects[i] == null) continue;
            positiveEffects[i].OnOwnerRemoveEffect(effect);
        }
        for (int i = 0; i < MAX_NEGITIVE_EFFECTS; i++)
        {
            if (negitiveEffects[i] == null) continue;
            negitiveEffects[i].OnOwnerRemoveEffect(effect);
        }
    }

    /// <summary>
    /// Returns the first null index in the group chosen by polarity, or -1 when all four slots are
    /// taken.
    /// </summary>
    private int GetEmptyIndex(bool positive)
    {
        if (positive)
        {
            for (int i = 0; i < MAX_POSITIVE_EFFECTS; i++)
            {
                if (positiveEffects[i] == null)
                    return i;
            }
        }
        else
        {
            for (int i = 0; i < MAX_NEGITIVE_EFFECTS; i++)
            {
                if (negitiveEffects[i] == null)
                    return i;
            }
        }

        return -1;
    }
    
    /// <summary>
    /// Builds the effect with the stored owner and puts it in the slot before setup runs; the
    /// caller must pass an index that is free in the matching group. If creation fails, null is
    /// returned and nothing is stored. Ready is left to the caller.
    /// </summary>
    private StatusEffect CreateEffect(int index, Entity applier, StatusEffectData data, bool gearEffect = false)
    {
        StatusEffect effect = StatusEffect.Create(data.guid,owner, applier);
        if (effect == null)
            return null;

        if (gearEffect == true)
            this.gearEffects[index] = effect;
        else if (data.positiveEffect)
            positiveEffects[index] = effect;
        else
            negitiveEffects[index] = effect;

        effect.setup(applier);
        return effect;
    }

    private int getStatusEffectIndex(StatusEffect effect)
    {
        if (effect.data.positiveEffect)
        {
            for (int i = 0; i < MAX_POSITIVE_EFFECTS; i++)
            {
                if (positiveEffects[i] == null) continue;
                if (positiveEffects[i] == effect)
                    return i;
            }
        }
        else
        {
            for (int i = 0; i < MAX_NEGITIVE_EFFECTS; i++)
            {
                if (negitiveEffects[i] == null) continue;
                if (negitiveEffects[i] == effect)
                    return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// True when a held effect of the same polarity shares the data's category; data with no
    /// category never matches. ApplyEffect calls this only after the override attempt has failed,
    /// and a match then rejects the new effect.
    /// </summary>
    private bool HasFromCategory(StatusEffectData data)
    {
        if (data.NoCategory())
            return false;

        if (data.positiveEffect)
        {
            for (int i = 0; i < MAX_POSITIVE_EFFECTS; i++)
            {
                if (positiveEffects[i] == null) continue;
                if (positiveEffects[i].data.CategoryEqual(data))
                    return true;
            }
        }
        else
        {
            for (int i = 0; i < MAX_NEGITIVE_EFFECTS; i++)
            {
                if (negitiveEffects[i] == null)
                    continue;

                if (negitiveEffects[i].data.CategoryEqual(data))
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Takes the first effect, positive slots before negative, that shares the category and has
    /// priority less than or equal to the new data's, so an equal priority also gives way. The new
    /// effect reuses that slot when the polarity matches. When it differs, the effect needs a free
    /// slot in its own group or null is returned. Example: a positive effect of priority 2 in slot
    /// 1 and new positive data of priority 3 clears slot 1 and refills it.
    /// </summary>
    private StatusEffect TryOverrideLesserEffect(Entity applier, StatusEffectData data)
    {
        if (data.NoCategory())
            return null;

        StatusEffect toOverrides = null;
        int index = -1;

        for (int i = 0; i < MAX_POSITIVE_EFFECTS; i++)
        {
            if (positiveEffects[i] == null) continue;
            if (positiveEffects[i].data.CategoryEqual(data) && positiveEffects[i].data.priority <= data.priority)
            {
                toOverrides = this.positiveEffects[i];
                index = i;
                break;
            }
        }

        if (index == -1)
        {
            for (int i = 0; i < MAX_NEGITIVE_EFFECTS;i++)
            {
                if (negitiveEffects[i] == null) continue;
                if (negitiveEffects[i].data.CategoryEqual(data) && negitiveEffects[i].data.priority <= data.priority)
                {
                    toOverrides = this.negitiveEffects[i];
                    index = i;
                    break;
                }
            }
        }

        if (index == -1)
            return null;

        if (toOverrides.data.positiveEffect != data.positiveEffect)
            index = GetEmptyIndex(data.positiveEffect);

        if (index == -1)
            return null;

        // The old effect is stomped, so all of its stacks go at once and its removal events fire
        // before the new effect is created.
        if (!RemoveEffect(toOverrides, true))
            return null;

        return CreateEffect(index, applier, data);
    }

    /// <summary>
    /// The null check covers the case where no handler is subscribed.
    /// </summary>
    public void FireEvent(StatusEffectUpdateEvent evt, StatusEffect effect)
    {
        if (onStatusEffectUpdated != null)
            onStatusEffectUpdated(evt, effect);
    }

    // Send effect to the entity (usually from a skill)
    public bool ApplyEffect(string effectGUID, Entity applier, Item armorItem = null)
    {
        // These run before the effect data is looked up, so the network forward and the quest
        // event happen whatever this call returns.
        if(this.owner is PlayerEntity)
        {
            // Let server apply it to the client
            if (gc.net.IsServer)
                (this.owner as PlayerEntity).Network.ApplyEffect(effectGUID, applier as EoSEntity);

            if (!gc.net.IsClient)
                (this.owner as PlayerEntity).Stats.quests.SendGameEvent(QuestGameEvent.ReceivedEffect, new object[] { effectGUID, applier });
        }

        StatusEffectData data = null;

        // Gear oriented StatusEffect
        if (armorItem != null)
        {
            // An empty armor item returns false without touching the gear effect already in its
            // slot.
            if (armorItem.isEmpty())
                return false;

            ArmorData armorData = armorItem.getTangibleData() as ArmorData;

            if (armorData != null)
            {
                // Each gear slot holds at most one effect: the previous one is stomped before the
                // new one is created.
                StatusEffect currentEffect = this.GetGearEffect((int)armorData.gearSlot);

                if (currentEffect != null)
                    this.RemoveEffect(currentEffect, true);

                // The effect comes from the armor's behaviour field; effectGUID plays no part in
                // the gear path.
                data = EGame.i.getDatabase().getTangible<StatusEffectData>(armorData.behaviour);
                if (data == null)
                    return false;

                StatusEffect effect = this.CreateEffect((int)armorData.gearSlot,applier,data,true);
                if (effect != null)
                {
                    effect.Ready(this.owner);
                    // No need for ui updates, we are only sending buffs to others as well as other status effects.
                    this.InformAddedEffect(effect);
                    return true;
                }
            }

            return false;
        }

        data = EGame.i.getDatabase().getTangible<StatusEffectData>(effectGUID);

        if (data == null)
            return false;

        // Stacking case
        if (data.maxStack != 0)
        {
            // A stack is added only below the cap; e.g. with maxStack 3 and 3 stacks this is
            // skipped and the reapply case below refreshes the effect instead.
            StatusEffect current = this.getEffect(effectGUID);
            if (current != null && current.GetStacks() < data.maxStack)
            {
                current.AddStack();
                this.FireEvent(StatusEffectUpdateEvent.Update, current);
                return true;
            }
        }

        // Reapply Case
        StatusEffect reapply = this.getEffect(effectGUID);
        // The slot stays the same; firing Removed and then Added lets listeners drop their entry
        // and rebuild it.
        if (reapply != null)
        {
            reapply.Reapply(applier);
            this.FireEvent(StatusEffectUpdateEvent.Removed, reapply);
            this.FireEvent(StatusEffectUpdateEvent.Added, reapply);
            return true;
        }

        // Override Case
        StatusEffect overrides = this.TryOverrideLesserEffect(applier, data);
        // CreateEffect has already stored the effect, so it only needs Ready, the notification and
        // the Added event, in the same order as a fresh effect.
        if (overrides != null)
        {
            overrides.Ready(this.owner);
            this.InformAddedEffect(overrides);
            this.FireEvent(StatusEffectUpdateEvent.Added, overrides);
            return true;
        }

       

        // Category case
        if (this.HasFromCategory(data))
            return false;

        // Reached only when no same-polarity effect of the same category is held; a full group
        // returns -1 and the call returns false.
        int index = this.GetEmptyIndex(data.positiveEffect);

        if (index != -1)
        {
            StatusEffect effect = this.CreateEffect(index,applier,data);
            if (effect != null)
            {
                effect.Ready(this.owner);
                this.InformAddedEffect(effect);
                this.FireEvent(StatusEffectUpdateEvent.Added, effect);
                return true;
            }
        }

        return false;
    }

    // Stomp = directly remove no matter the stack
    public bool RemoveEffect(StatusEffect effect, bool stomp = false)
    {
        // Matches by reference. The whole effect goes when stomp is set, when the effect does not
        // stack (maxStack 0), or when it has one stack or fewer; otherwise one stack is removed
        // and Update fires. Example: maxStack 5 with 3 stacks and no stomp leaves 2. A positive or
        // negative match returns true.
        for (int i = 0; i < MAX_POSITIVE_EFFECTS; i++)
        {
            if (positiveEffects[i] == null) continue;
            if (positiveEffects[i] == effect)
            {
                if (stomp == true || effect.data.maxStack == 0 || effect.GetStacks() <= 1)
                {
                    this.positiveEffects[i].Removed();
                    this.InformRemovedEffect(effect);
                    this.FireEvent(StatusEffectUpdateEvent.Removed, effect);
                    // The slot is cleared last, so Removed(), the notified effects and the event
                    // handlers all run while the effect is still in place.
                    this.positiveEffects[i] = null;
                }
                else
                {
                    effect.RemoveStack();
                    this.FireEvent(StatusEffectUpdateEvent.Update, effect);
                }

                return true;
            }
        }
        for (int i = 0; i < MAX_NEGITIVE_EFFECTS; i++)
        {
            if (negitiveEffects[i] == null) continue;
            if (negitiveEffects[i] == effect)
            {
                
                if (stomp == true || effect.data.maxStack == 0 || effect.GetStacks() <= 1)
                {
                    this.negitiveEffects[i].Removed();
                    this.InformRemovedEffect(effect);
                    this.FireEvent(StatusEffectUpdateEvent.Removed, effect);
                    this.negitiveEffects[i] = null;
                }
                else
                {
                    effect.RemoveStack();
                    this.FireEvent(StatusEffectUpdateEvent.Update, effect);
                }

                return true;
            }
        }

        // Gear effects are always removed whole, whatever their stacks or the stomp flag.
        for (int i = 0; i < MAX_GEAR_EFFECTS; i++)
        {
            if (gearEffects[i] == null) continue;
            if (gearEffects[i] == effect)
            {
                this.gearEffects[i].Removed();
                this.InformRemovedEffect(effect);
                this.FireEvent(StatusEffectUpdateEvent.Removed, effect);
                this.gearEffects[i] = null;
            }
        }
        return false;
    }
}
