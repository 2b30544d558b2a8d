namespace Zentevik.EvvaVex.Private.Interfaces.Utilities
{
	///<summary>
	/// Creates an instance of a wrapper class
	///</summary>
	public delegate object CreateObjectInstance();
}
