using System;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework
{
	///<summary>
	/// Base of the COM wrappers of .NET objects. A ContextBoundObject, so that the singleton proxy can serve its subclasses.
	///</summary>
	public class ComBaseWrapper : ContextBoundObject, IComWrapper
	{
		/// <summary>
		/// Null until assigned through PureDotnetObject; this class itself never creates or checks
		/// the wrapped object.
		/// </summary>
		object pureDotnetObject;

		///<summary>
		/// The wrapped .NET object
		///</summary>
		public virtual object PureDotnetObject
		{
			get
			{
				return pureDotnetObject;
			}
			set
			{
				pureDotnetObject = value;
			}
		}
	}
}
