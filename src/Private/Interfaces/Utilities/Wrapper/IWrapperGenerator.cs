/*
 * Returns, for an object and its context name, its wrapper's CreateObjectInstance.
 */
namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper
{
	public interface IWrapperGenerator
	{
		CreateObjectInstance GetWrapperFor(object inObject, string objectContext);
	}
}
