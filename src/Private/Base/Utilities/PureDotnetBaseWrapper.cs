namespace Zentevik.EvvaVex.Private.Base.Utilities
{
	///<summary>
	/// Base of the .NET wrappers of COM objects
	///</summary>
	public class PureDotnetBaseWrapper
	{
		object comObject;

		///<summary>
		/// The wrapped COM object
		///</summary>
		public object ComObject
		{
			get
			{
				return comObject;
			}
			set
			{
				comObject = value;
			}
		}
	}
}
