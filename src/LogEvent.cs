/*
 * Defines the wrapper utilities' log event categories; the map loaders and ClassInfo check IsOn
 * before building costly messages.
 */
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
	///<summary>
	/// The event log constants
	///</summary>
	public sealed class LogEvent : BaseLogEvent
 	{
	  	/// <summary>
	  	/// All five events share this value and differ only in the index and label passed to Init.
	  	/// </summary>
	  	const int OID = 71315;

		static internal BaseLogEvent unknown = new LogEvent().Init(OID,0,"UNKNOWN");
		static internal BaseLogEvent wrapperGenerator = new LogEvent().Init(OID,1,"WRAPPER_GENERATOR");
		static internal BaseLogEvent interfaceInfo = new LogEvent().Init(OID,2,"INTERFACE_INFO");
		static internal BaseLogEvent objectInfo = new LogEvent().Init(OID,3,"OBJECT_INFO");
		static internal BaseLogEvent codeCompiler = new LogEvent().Init(OID,4,"CODE_COMPILER");
	}
}
