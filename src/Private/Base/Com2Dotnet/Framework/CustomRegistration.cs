using Microsoft.Win32;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework
{
	public static class CustomRegistration
	{
		///<summary>
		/// Called by the registration functions of the co-creatable wrappers: registers (or removes) the class's
		/// AppID, the value AppID under HKCR\CLSID\{clsid} and the key HKCR\AppID\{appId} with the description
		///</summary>
		public static void ComRegisterFunction(bool register, string clsid, string appId, string description)
		{
			if (register)
			{
				using (RegistryKey key = Registry.ClassesRoot.CreateSubKey("CLSID\\" + clsid))
				{
					key.SetValue("AppID", appId);
				}
				using (RegistryKey key = Registry.ClassesRoot.CreateSubKey("AppID\\" + appId))
				{
					key.SetValue("", description);
				}
			}
			else
			{
				using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("CLSID\\" + clsid, true))
				{
					if (key != null)
						key.DeleteValue("AppID", false);
				}
				Registry.ClassesRoot.DeleteSubKeyTree("AppID\\" + appId, false);
			}
		}
	}
}
