namespace JallaFen.UI
{
	/// <summary>
	/// Marks a UI element that can be dragged to an <see cref="IDropContainer"/>.
	/// </summary>
	public interface IDragElement
	{
	}
}
