/// <summary>
/// Status effect that adds its data's attribute set to a player owner on ready and on each added
/// stack, and subtracts it for each removed stack. On final removal it subtracts one copy per
/// remaining stack. Owners that are not players are left untouched.
/// </summary>
[Factory("StatusEffects", "Buff")]
public class Buff : StatusEffect
{
    public Buff() : base()
    {

    }

    protected override void OnStackAdded()
    {
        if (owner.entityTypeID == (int)EntityType.Player)
        {
            PlayerEntity p = (PlayerEntity)owner;
            p.Stats.attributes.Add(data.addAttributes);
        }
    }
    protected override void OnStackRemoved()
    {
        if (owner.entityTypeID == (int)EntityType.Player)
        {
            PlayerEntity p = (PlayerEntity)owner;
            p.Stats.attributes.Subtract(data.addAttributes);
        }
    }
    protected override void OnReady()
    {
        if (owner.entityTypeID == (int)EntityType.Player)
        {
            PlayerEntity p = (PlayerEntity)owner;
            p.Stats.attributes.Add(data.addAttributes);
        }
    }

    protected override void OnRemoved()
    {
        // Subtracts once per remaining stack; for example, 3 stacks remove the attributes three
        // times.
        for (int i = 0; i < Stacks; i++)
        {
            if (owner.entityTypeID == (int)EntityType.Player)
            {
                PlayerEntity p = (PlayerEntity)owner;
                p.Stats.attributes.Subtract(data.addAttributes);
            }
        }
    }


}
