using System;
using System.Xml;
using System.IO;
using System.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.NativeUtilities;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
	///<summary>
	///Maps event interfaces to their COM source interfaces.
	///</summary>
	public sealed class EventSourceSinkMap
	{
		///<summary>
		///The singleton instance of the class
		///</summary>
		static private EventSourceSinkMap map = new EventSourceSinkMap();

		///<summary>
		///Dictionary for holding the eventInterface - Source Interface entries.
		///</summary>
		private Hashtable eventToComSource;
		
		///<summary>
		///Constructor that loads the Event to Source Map from a XML file
		///</summary>
		///<exception>Will throw an exception if the underlying XML file can't be loaded</exception>
		private EventSourceSinkMap()
		{
			// This runs from a static field initializer, so a failure here makes the type
			// unusable.
			eventToComSource = new Hashtable();
			Stream  xmlFile = Resources.GetManifestResourceStream( this.GetType().Assembly, "ComSourceInterfaceMap.xml" );
			
			XmlTextReader reader = new XmlTextReader(xmlFile);
			reader.WhitespaceHandling= WhitespaceHandling.None;
			string eventSource = null;
			ArrayList sourceList = null;

			string tagging = null;
			while(reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						// Text goes to the most recently opened element, because tagging is not
						// cleared on end tags.
						tagging = reader.Name;
						break;
					case XmlNodeType.Text:
						if(String.Equals(tagging,"EventIface"))
						{
							// Values are stored untrimmed, so surrounding spaces in the XML become
							// part of the key.
							eventSource = reader.Value;
						}
						else if(String.Equals(tagging,"ComSourceIface"))
						{
							if(sourceList == null)
							{
								sourceList = new ArrayList();
							}
							sourceList.Add(reader.Value);
						}
						break;
					case XmlNodeType.EndElement:
						if(String.Equals(reader.Name,"Entry"))
						{
							// Throws on a duplicate EventIface or an Entry without one (null key).
							// An Entry with no ComSourceIface stores a null list.
							eventToComSource.Add(eventSource,sourceList);
							eventSource = null;
							sourceList = null;
						}
						break;
				}
			}
			xmlFile.Close();
		}

		///<summary>
		///Returns the only instance of the object
		///</summary>
		public static EventSourceSinkMap Map
		{
			get
			{
				return map;
			}
		}

		///<summary>
		///Indexer by which the collection of the actual source interface Names is returned based on the
		///provided EventSink name
		///</summary>
		///<param name="eventIface">Event Sink interface name</param>
		///<returns>List of source interfaces whose names are the Value part of an element in an ArrayList class</returns>
		public ArrayList this[string eventIface]
		{
			get
			{
				// Returns null for an unknown name. A null name throws.
				return eventToComSource[eventIface] as ArrayList;
			}
		}

		public bool ContainsEventIface(string interfaceName)
		{
			return eventToComSource.Contains(interfaceName);
		}

		/// <summary>
		/// Reverse lookup from a source interface name to its event interface. Every entry is
		/// scanned, so if several lists hold the name, the last key in Hashtable order wins.
		/// Returns null when none match.
		/// </summary>
		public string NotifyToEvents(string notifyName)
		{
			string retValue = null;
			if(eventToComSource != null)
			{
				ICollection keys = eventToComSource.Keys;
				IEnumerator iter = keys.GetEnumerator();
				while(iter.MoveNext())
				{
					string tmp = iter.Current as string;
					ArrayList notifyNames = eventToComSource[tmp] as ArrayList;
					if(notifyNames.Contains(notifyName))
					{
						retValue = tmp;
					}
				}
			}
			return retValue;
		}
	}
}
