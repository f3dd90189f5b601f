/*
 * An action that the owner holds at most one of, in doubleTapAction. Activating one deactivates
 * the previous holder. Deactivating clears the slot only if it still points here. Double taps go
 * to the overridable OnDoubleTap, which does nothing by default.
 */
using UnityEngine;

public class DoubleTapAction : Action
{
    public override bool OnActivate()
    {
        if (owner.doubleTapAction != this && owner.doubleTapAction != null)
            owner.doubleTapAction.Deactivate();

        owner.doubleTapAction = this;

        return true;
    }

    public override void OnDeactivate()
    {
        if (owner.doubleTapAction == this)
            owner.doubleTapAction = null;
    }

    public void DoubleTap(float direction)
    {
        OnDoubleTap(direction);
    }

    public virtual void OnDoubleTap(float direction)
    {

    }
}
