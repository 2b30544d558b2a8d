using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Logging
{
	///<summary>
	/// Base of the event log constants; an event is on when the setting named after it is true
	///</summary>
	public class BaseLogEvent
	{
		string name;

		public BaseLogEvent Init(int oid, int id, string name)
		{
			this.name = name;
			return this;
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public bool IsOn
		{
			get
			{
				return Wall.RootGetBoolean(name, false);
			}
		}
	}
}
