/*
 * Loads named contexts from the embedded ContextMap.xml resource into one static ContextMap, built
 * by its static constructor, and hands out Context objects by ID. Each Context gathers mandatory
 * and optional interface names while the XML is read, and freezes them into arrays when its
 * closing tag arrives. ClassInfo looks a context up by name and probes a COM object for those
 * interfaces.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using Zentevik.EvvaVex.Private.Base.Utilities.NativeUtilities;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{

	public class Context
	{
		string context;
		ArrayList requiredInterfaces;
		ArrayList optionalInterfaces;
		/// <summary>
		/// Filled only by WrapUp; until then, or when nothing went into the matching list,
		/// MandatoryInterfaces and OptionalInterfaces return null, which ClassInfo.AddFromList
		/// treats as empty.
		/// </summary>
		string[] requiredInterfacesArray;
		string[] optionalInterfacesArray;

		internal Context()
		{
		}

		public string[] MandatoryInterfaces
		{
			get
			{
				return requiredInterfacesArray;
			}
		}

		public string[] OptionalInterfaces
		{
			get
			{
				return optionalInterfacesArray;
			}
		}

		public void AddToMandatory(string interfaceName)
		{
			if(requiredInterfaces == null)
			{
				requiredInterfaces = new ArrayList();
			}
			requiredInterfaces.Add(interfaceName);
		}

		public void AddToOptional(string interfaceName)
		{
			if(optionalInterfaces == null)
			{
				optionalInterfaces = new ArrayList();
			}
			optionalInterfaces.Add(interfaceName);
		}

		public string Name
		{
			set
			{
				context = value;
			}
			get
			{
				return context;
			}
		}

		/// <summary>
		/// Copies each pending list into its array and drops the list.
		/// </summary>
		public void WrapUp()
		{
			if(optionalInterfaces != null)
			{
				optionalInterfacesArray = (optionalInterfaces.ToArray(typeof(string)) as string[]);
				optionalInterfaces = null;
			}
			if(requiredInterfaces != null)
			{
				requiredInterfacesArray = (requiredInterfaces.ToArray(typeof(string)) as string[]);
				requiredInterfaces = null;
			}
		}
	}

	public sealed class ContextMap	
	{
		static ContextMap map;
		
		Hashtable contextToInterface;

		static ContextMap()
		{
			map = new ContextMap();
			map.LoadMap();
		}

		public static ContextMap Map
		{
			get
			{
				return map;
			}
		}

		/// <summary>
		/// Returns null for an unknown ID; a null key makes Hashtable.Contains throw, which is
		/// logged and rethrown, so the ObjectContext setter in ClassInfo checks for null first.
		/// </summary>
		public Context this[string key]
		{
			get
			{
				try
				{
					if(contextToInterface.Contains(key))
					{
						return contextToInterface[key] as Context;
					}
					else
					{
						return null;
					}
				}
				catch(Exception e)
				{
					Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogFailed(LogEvent.wrapperGenerator,"Map doesnt contain key "+key ,e);
					throw;
				}
			}
		}

		void LoadMap()
		{
			contextToInterface = new Hashtable();
			Stream  xmlFile = Resources.GetManifestResourceStream( this.GetType().Assembly, "ContextMap.xml" );

			XmlTextReader reader = new XmlTextReader(xmlFile);
			reader.WhitespaceHandling = WhitespaceHandling.None;
			Context context = null;
			bool read = reader.Read();
			bool isRequired = false;

			while(read)
			{
				// A self-closing Context element is skipped along with its attributes, so it never
				// reaches the map.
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
							case "Context":
								context = new Context();
								if(reader.HasAttributes)
								{
									// Continue skips the Read at the loop end so the next pass
									// sees the attribute node.
									reader.MoveToFirstAttribute();
									continue;
								}
								break;
							case "Required":
								isRequired = true;
								break;
							case "Optional":
								isRequired = false;
								break;
						}
						break;
					case XmlNodeType.Attribute:
						switch(reader.Name)
						{
							case "ID":
								context.Name = reader.Value.Trim();
								break;
						}
						if(reader.MoveToNextAttribute())
						{
							continue;
						}					
						break;
					// Text joins the list chosen by the last Required or Optional element seen, so
					// a context ALL holding Required IFoo and Optional IBar gives Mandatory {IFoo}
					// and Optional {IBar}.
					case XmlNodeType.Text:
						if(isRequired)
						{
							context.AddToMandatory(reader.Value.Trim());
						}
						else
						{
							context.AddToOptional(reader.Value.Trim());
						}
						break;
					case XmlNodeType.EndElement:
						switch(reader.Name)
						{
							case "Context":
								context.WrapUp();
								// Hashtable.Add throws on a duplicate or missing ID, and from the
								// static constructor that surfaces as a
								// TypeInitializationException on first use of ContextMap.
								contextToInterface.Add(context.Name,context);
								break;
						}
						break;
				}
				read = reader.Read();
			}

			xmlFile.Close();
		}
	}
}
