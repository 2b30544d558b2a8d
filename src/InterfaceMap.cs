/*
 * Builds one static table from the embedded InterfaceMap.xml resource, mapping each interface name
 * to its InterfaceInfo. Each Entry element groups IDLInterface and DotNetInterface elements, each
 * with event and namespace attributes and its name as text. When an entry closes, each .NET
 * interface is linked to that entry's COM names and each COM interface to its .NET names.
 * ClassInfo uses these links to turn names on one side into names on the other.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using Zentevik.EvvaVex.Private.Base.Utilities.NativeUtilities;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
	public sealed class InterfaceMap
	{
		static InterfaceMap map;

		Hashtable interfaces;

		/// <summary>
		/// A load failure is logged and swallowed, so the map keeps whatever entries were added
		/// before the error and lookups for the rest return null.
		/// </summary>
		static InterfaceMap()
		{
			map = new InterfaceMap();

			try
			{
				map.LoadMap();
			}
			catch(Exception e)
			{
				Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogFailed(LogEvent.interfaceInfo, "Reading public Interface Map failed",e);
			}
		}

		public static InterfaceMap Map
		{
			get
			{
				return map;
			}
		}
		
		/// <summary>
		/// Returns null for an unknown name; a null name makes Hashtable throw.
		/// </summary>
		public InterfaceInfo this[string index]
		{
			get
			{
				return interfaces[index] as InterfaceInfo;
			}
		}

		private InterfaceMap()
		{
		}

		void LoadMap()
		{
			interfaces = new Hashtable(300);

			Stream  xmlFile = Resources.GetManifestResourceStream( this.GetType().Assembly, "InterfaceMap.xml" );

			XmlTextReader reader = new XmlTextReader(xmlFile);
			reader.WhitespaceHandling = WhitespaceHandling.None;

			//Temporary collections for holding the related items
			ArrayList dotnetInterfaceList = null;
			ArrayList comInterfaceList = null;

			ArrayList relatedDotnetInterfacesList = null;
			ArrayList relatedComInterfacesList = null;
			InterfaceInfo info = null;
			bool isComInterface = false; 


			bool read = reader.Read();
			while(read)
			{
				// A self-closing interface element is skipped with its attributes, so no
				// InterfaceInfo is made for it.
				if(reader.IsEmptyElement)
				{
					//ignore empty nodes
					read = reader.Read();
					continue;
				}
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						switch(reader.Name)
						{
							// Fresh lists for each entry keep links from crossing entries, and the
							// COM flag stays off until an interface element sets it.
							case "Entry":
								dotnetInterfaceList = new ArrayList();
								relatedDotnetInterfacesList = new ArrayList();
								relatedComInterfacesList = new ArrayList();
								comInterfaceList = new ArrayList();
								isComInterface = false;
								break;
							case "IDLInterface":
								isComInterface = true;
								info = new InterfaceInfo();
								// Continue skips the trailing Read so the attribute nodes are
								// handled on the next passes against this new info.
								if(reader.HasAttributes)
								{
									reader.MoveToFirstAttribute();
									continue;
								}
								break;
							case "DotNetInterface":
								isComInterface = false;
								info = new InterfaceInfo();
								if(reader.HasAttributes)
								{
									reader.MoveToFirstAttribute();
									continue;
								}
								break;
						}
						break;
					case XmlNodeType.Attribute:
						switch(reader.Name)
						{
							case "EventSource" : 
								// Matched case-insensitively, so True or TRUE count; if both
								// EventSource and EventSink are true, EventType keeps the one read
								// last.
								if(reader.Value != null && 
									String.Compare(reader.Value,"true",true,System.Globalization.CultureInfo.InvariantCulture)==0)
								{
									info.EventType = EventInterfaceType.EventSource;
									info.IsEventInterface = true;
								}
								break;
							case "EventSink" :
								if(reader.Value != null && 
									String.Compare(reader.Value,"true",true,System.Globalization.CultureInfo.InvariantCulture)==0)
								{
									info.EventType = EventInterfaceType.EventSink;
									info.IsEventInterface = true;
								}
								break;
							case "NameSpace" :
								info.Namespace = reader.Value;
								Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogDebug(LogEvent.unknown, "NameSpace : " + info.Namespace);
								break;
						}
						if(reader.MoveToNextAttribute())
						{
							continue;
						}
						break;
					case XmlNodeType.Text:
						// The trimmed text becomes the name and is also recorded for its own side
						// of the entry, which later becomes the related list of the other side.
						info.Name = reader.Value.Trim("\r\n ".ToCharArray());
						if(isComInterface)
						{
							relatedComInterfacesList.Add(info.Name);
						}
						else
						{
							relatedDotnetInterfacesList.Add(info.Name);
						}
						Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogDebug(LogEvent.unknown, "Interface name : " + info.Name );
						break;
					case XmlNodeType.EndElement:
						switch(reader.Name)
						{
							case "Entry":
								// An entry with DotNetInterface IFoo and IDLInterfaces IFooA and
								// IFooB gives IFoo related {IFooA, IFooB}, and IFooA and IFooB
								// each related {IFoo}.
								for(int index = 0; index < dotnetInterfaceList.Count;index++)
								{
									InterfaceInfo iinfo = dotnetInterfaceList[index] as InterfaceInfo;
									string[] relatedInterfaceArray = relatedComInterfacesList.ToArray(typeof(string)) as string[];
									iinfo.RelatedInterfaces = relatedInterfaceArray;

									// A name already present keeps its first entry, so a later
									// entry that reuses it is dropped without a log message.
									if(iinfo.Name != null && !interfaces.Contains(iinfo.Name))
									{
										interfaces.Add(iinfo.Name,iinfo);
										if(LogEvent.unknown.IsOn)
										{
											StringBuilder builder = new StringBuilder();

											builder.Append("\n\nInterface INFO:\n\t");
											builder.Append("Interface Name: ");
											builder.Append(iinfo.Name);
											builder.Append("\n\tRelated Interfaces:");

											for(int tmp = 0 ;tmp < relatedInterfaceArray.Length; tmp++)
											{
												builder.Append("\n\t\t");
												builder.Append(relatedInterfaceArray[tmp]);
											}
											
											Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogInfo(LogEvent.unknown, builder.ToString());
										}
									}
								}
								for(int index =0; index < comInterfaceList.Count; index++)
								{
									InterfaceInfo iinfo = comInterfaceList[index] as InterfaceInfo;
									string[] relatedInterfaceArray = relatedDotnetInterfacesList.ToArray(typeof(string)) as string[];
									iinfo.RelatedInterfaces = relatedInterfaceArray;

									if(iinfo.Name != null && !interfaces.Contains(iinfo.Name))
									{
										interfaces.Add(iinfo.Name,iinfo);
										if(LogEvent.unknown.IsOn)
										{
											StringBuilder builder = new StringBuilder();

											builder.Append("\n\nInterface INFO:\n\t");
											builder.Append("Interface Name: ");
											builder.Append(iinfo.Name);
											builder.Append("\n\tRelated Interfaces:");

											for(int tmp = 0 ;tmp < relatedInterfaceArray.Length; tmp++)
											{
												builder.Append("\n\t\t");
												builder.Append(relatedInterfaceArray[tmp]);
											}
											
											Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogInfo(LogEvent.unknown, builder.ToString());
										}
									}
								}

								break;
							case "IDLInterface":
							case "DotNetInterface":
								// The info is queued here and linked only when the enclosing Entry
								// closes, once every name in that entry is known.
								if(isComInterface)
									comInterfaceList.Add(info);
								else
									dotnetInterfaceList.Add(info);

								isComInterface = false;
								break;
						}
						break;
				}
				read = reader.Read();
			}
			Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogDebug(LogEvent.unknown, "Reading Interface Map exited normally");
			xmlFile.Close();
		}
	}
}
