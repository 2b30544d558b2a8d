namespace Zentevik.EvvaVex.Private.Base.Utilities.Config
{
	public static class ConfigUtil
	{
		///<summary>
		/// The account of everyone
		///</summary>
		public const string EveryOne = "Everyone";
	}
}
