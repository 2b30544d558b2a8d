namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper
{
	///<summary>
	/// Marks a managed object that stands for a COM object
	///</summary>
	public interface IComWrapper
	{
	}
}
