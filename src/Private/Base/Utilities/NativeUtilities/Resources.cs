using System.Reflection;

namespace Zentevik.EvvaVex.Private.Base.Utilities.NativeUtilities
{
	public static class Resources
	{
		///<summary>
		/// Returns the manifest resource named name, or whose name ends in .name; null when there is none
		///</summary>
		public static System.IO.Stream GetManifestResourceStream(Assembly assembly, string name)
		{
			foreach (string resource in assembly.GetManifestResourceNames())
			{
				if (resource == name || resource.EndsWith("." + name))
				{
					return assembly.GetManifestResourceStream(resource);
				}
			}
			return null;
		}
	}
}
