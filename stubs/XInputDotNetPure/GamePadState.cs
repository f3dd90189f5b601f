// Stand-in for XInputDotNetPure's game-pad state (GamePadState and the parts the game reads): no pad is ever connected,
// so every state is the default one: not connected, buttons released, sticks and triggers at rest.
namespace XInputDotNetPure
{
	public enum ButtonState { Released, Pressed }

	public struct GamePadState
	{
		public bool IsConnected;
		public GamePadButtons Buttons;
		public GamePadDPad DPad;
		public GamePadThumbSticks ThumbSticks;
		public GamePadTriggers Triggers;
	}

	public struct GamePadButtons { public ButtonState A, Back, LeftShoulder, LeftStick, RightShoulder; }

	public struct GamePadDPad { public ButtonState Left, Right; }

	public struct GamePadThumbSticks
	{
		public struct StickValue { public float X, Y; }
		public StickValue Left, Right;
	}

	public struct GamePadTriggers { public float Left, Right; }
}
