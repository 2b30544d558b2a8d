using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Interfaces.Base.Com2Dotnet
{
	///<summary>
	/// COM source interface of IOrderedCollection
	///</summary>
	[ComVisible(true)]
	[Guid("5B0C7A52-3E47-4C1D-9F3A-6A2E1D8B4C02")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IOrderedCollectionNotify
	{
		[DispId(1)]
		void Changed();
	}
}
