namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework
{
	///<summary>
	/// Base of the singleton COM wrappers, marked CPMSSingletonProxy: every creation yields the one instance,
	/// whose constructor runs again each time, so it keeps the first .NET object that it is given.
	///</summary>
	public class ComSingletonBaseWrapper : ComBaseWrapper
	{
		public override object PureDotnetObject
		{
			get
			{
				return base.PureDotnetObject;
			}
			set
			{
				if (base.PureDotnetObject == null)
					base.PureDotnetObject = value;
			}
		}
	}
}
