/*
 * Returns a CreateObjectInstance for an object. For managed objects it first tries a cached entry
 * keyed by the full type name. Otherwise it analyses the object with ClassInfo and generates a
 * wrapper through WrapperCodeGenerator. A static IRuntimeDerive, created by reflection from
 * ComUtils on the first construction and shared by all instances, derives the object context for
 * COM objects that arrive without one.
 */
using System;

using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.Wrapper;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
	public class WrapperFactory : IWrapperGenerator
	{
        static IRuntimeDerive compDeriveImpl;

        public WrapperFactory()
        {
            if (compDeriveImpl == null)
            {
                Type comUtilsType = AssemblyUtil.GetType("Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.ComUtils");
                compDeriveImpl = (IRuntimeDerive)Activator.CreateInstance(comUtilsType);
            }
        }
        
		public CreateObjectInstance GetWrapperFor(object inObject, string objectContext)
		{
			CreateObjectInstance inst = null;
			string objCtxt = objectContext;

			// A null object yields null.
			if (inObject != null)
			{
                bool isCom = Marshal.IsComObject(inObject);
                
                // COM objects skip the cache lookup and always go through generation.
                if (!isCom)
				{
					string objName = inObject.GetType().FullName;
					
					// Try and get a instance of this type

					WrapperCodeGenerator.loadedTypes.TryGetValue(objName, out inst);
				}

				if (inst == null)
				{			
					ClassInfo analyzer = new ClassInfo(inObject);
					
                    // An explicit context is used as given. A managed object with no context keeps
                    // null. A COM object's context is derived and, failing that, becomes "ALL".
                    if (objCtxt == null)
					{
                                                
                        if (isCom)
                        {
                            objCtxt = compDeriveImpl.GetRuntimeInfo(inObject);                            

                            if (objCtxt == null)
                            {
                                Log.LogDebug(LogEvent.wrapperGenerator, "Couldnot derive object context, fall back to ALL context");

                                objCtxt = "ALL";
                            }
                        }						
					}
					
					analyzer.ObjectContext = objCtxt;
					
					WrapperCodeGenerator generator = new WrapperCodeGenerator(analyzer);
					
					inst = generator.GetWrapper();

					// The analyzer is disposed once the wrapper is produced. This method does not
					// add the result to loadedTypes itself.
					analyzer.Dispose();
				}
			}
						
			return inst;
		}
	}
}
