using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.Wrapper;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework
{
	public class ComUtils : IRuntimeDerive
	{
		[ComImport]
		[Guid("B196B283-BAB4-101A-B69C-00AA00341D07")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		interface IProvideClassInfo
		{
			ITypeInfo GetClassInfo();
		}

		///<summary>
		/// Returns true if the object supports the interface of that GUID
		///</summary>
		public static bool SupportsInterface(object inObject, Guid iid)
		{
			if (!Marshal.IsComObject(inObject))
			{
				//Mono's QueryInterface answers no for every ContextBoundObject, so the class is asked
				foreach (Type item in inObject.GetType().GetInterfaces())
				{
					if (item.GUID == iid)
						return true;
				}
				return false;
			}

			IntPtr unknown = Marshal.GetIUnknownForObject(inObject);
			try
			{
				IntPtr pointer;
				if (Marshal.QueryInterface(unknown, ref iid, out pointer) != 0)
					return false;
				Marshal.Release(pointer);
				return true;
			}
			finally
			{
				Marshal.Release(unknown);
			}
		}

		///<summary>
		/// Derives the context of a COM object from its own type information: the name of its coclass;
		/// null when it gives none
		///</summary>
		public string GetRuntimeInfo(object comObject)
		{
			IProvideClassInfo provider = comObject as IProvideClassInfo;
			if (provider == null)
				return null;

			string name, docString, helpFile;
			int helpContext;
			provider.GetClassInfo().GetDocumentation(-1, out name, out docString, out helpContext, out helpFile);
			return name;
		}

		///<summary>
		/// Called by the constructor of a co-creatable wrapper: true when no frame of the product's own code
		/// called that constructor, i.e. when COM activates the class
		///</summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool callContextIsExternalCOMActivation()
		{
			//Frame 0 is this method, frame 1 the wrapper's constructor
			StackTrace trace = new StackTrace(2, false);
			for (int index = 0; index < trace.FrameCount; index++)
			{
				System.Reflection.MethodBase method = trace.GetFrame(index).GetMethod();
				if (method != null && method.DeclaringType != null && method.DeclaringType.FullName.StartsWith("Zentevik.EvvaVex."))
					return false;
			}
			return true;
		}

		///<summary>
		/// Logs an error that the constructor of a wrapper met, and returns the exception it throws
		///</summary>
		public static Exception LogUnexpectedError(Exception e, bool isNonRecoverable)
		{
			if (isNonRecoverable)
				Log.LogNonRecoverableError(LogEvent.wrapperGenerator, "Unexpected error while creating the wrapper", e);
			else
				Log.LogFailed(LogEvent.wrapperGenerator, "Unexpected error while creating the wrapper", e);
			return e;
		}
	}
}
