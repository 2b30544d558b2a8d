using System.IO;
using System.Reflection;
using Zentevik.EvvaVex.Private.Base.Utilities.NativeUtilities;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Stream
{
	public static class ResourceUtil
	{
		///<summary>
		/// Returns the manifest resource of the assembly named name, else the file at name
		///</summary>
		public static System.IO.Stream GetResourceAsStream(string name, Assembly assembly)
		{
			return Resources.GetManifestResourceStream(assembly, name) ?? File.OpenRead(name);
		}
	}
}
