using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Proxies;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework
{
	///<summary>
	/// Makes every creation of the class it marks (a ComSingletonBaseWrapper) yield the class's one instance
	///</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CPMSSingletonProxyAttribute : ProxyAttribute
	{
		static Dictionary<Type, MarshalByRefObject> instances = new Dictionary<Type, MarshalByRefObject>();

		public override MarshalByRefObject CreateInstance(Type serverType)
		{
			lock (instances)
			{
				MarshalByRefObject instance;
				if (!instances.TryGetValue(serverType, out instance))
				{
					instance = base.CreateInstance(serverType);
					instances.Add(serverType, instance);
				}
				return instance;
			}
		}
	}
}
