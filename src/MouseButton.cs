public enum MouseButton
{
	Left
}
