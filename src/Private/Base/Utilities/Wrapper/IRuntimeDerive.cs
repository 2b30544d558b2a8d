namespace Zentevik.EvvaVex.Private.Base.Utilities.Wrapper
{
	///<summary>
	/// Derives the object context of a COM object at run time
	///</summary>
	public interface IRuntimeDerive
	{
		string GetRuntimeInfo(object comObject);
	}
}
