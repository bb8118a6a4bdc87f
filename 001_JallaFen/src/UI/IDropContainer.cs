namespace JallaFen.UI
{
	/// <summary>
	/// Marks a UI element that accepts dropped <see cref="IDragElement"/>s.
	/// </summary>
	public interface IDropContainer
	{
	}
}
