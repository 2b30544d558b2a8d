namespace Zentevik.EvvaVex.Pkg.Interfaces.Utilities
{
	public delegate void OrderedCollectionChanged();

	///<summary>
	/// Events of an ordered collection
	///</summary>
	public interface IOrderedCollectionEvents
	{
		event OrderedCollectionChanged Changed;
	}
}
