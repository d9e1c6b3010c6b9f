namespace libmpv.Host.Types
{
	/// <summary>
	/// The mouse button behind a video mouse event.
	/// </summary>
	public enum MouseInput
	{
		None,
		Left,
		Right,
		Middle
	}
}
