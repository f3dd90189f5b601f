/*
 * Action with no behaviour of its own: activation always succeeds and deactivation does nothing.
 */
using UnityEngine;

[Factory("Actions", "WallJumpAction")]
public class WallJumpAction : Action
    {
        public WallJumpAction()
        {
        }

        public override bool OnActivate()
        {
            return true;
        }

        public override void OnDeactivate()
        {
        }
    }
