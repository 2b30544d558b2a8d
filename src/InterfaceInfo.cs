/*
 * Describes one interface read by InterfaceMap: its name, namespace, event role and the names it
 * is linked to on the other side of the .NET and COM boundary, with its CLR Type resolved only
 * when first asked for.
 */
using System;
using System.Collections;
using System.Text;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
	public class InterfaceInfo
	{
		//Default values
		bool isEvent ;
		EventInterfaceType eventType;
		Type internalType = null;
		bool foundOnce = false;
		string nameSpace;
		string interfaceName;
		string[] relatedInterfaceNames;

		public InterfaceInfo()
		{
		}

		public string[] RelatedInterfaces
		{
			get
			{
				return relatedInterfaceNames;
			}
			// Stores the names minus this interface's own, so Name must be set first; for Name IA
			// and {IA, IB, IC} the text IB/IC/ trims to IB/IC and splits to {IB, IC}, while {IA}
			// alone yields one empty string, which ClassInfo skips.
			set
			{
				//For interfaces that are not Events intself are used
				//We don't need to add the same interface to itself
				StringBuilder builder = new StringBuilder();
				int index;
				for(index = 0; index< value.Length;index++)
				{
					if(!value[index].Equals(interfaceName))	
					{
						builder.Append(value[index]);
						builder.Append("/");
					}
				}
				relatedInterfaceNames = builder.ToString().TrimEnd('/').Split('/');
			}
		}

		public string FullName
		{
			get
			{
				return nameSpace + "." + interfaceName;
			}
		}

		public Type InterfaceType
		{
			get
			{
				// Resolution runs once and is cached even when it fails; the IList and IEnumerator
				// names map straight to framework types, and any exception leaves null.
				if(!foundOnce)
				{
					try
					{
						if( FullName == "System.Collections.IList" || FullName == "IList"  )
						{
							internalType = typeof(IList);
						}
						else if(FullName == "System.Collections.IEnumerator" || FullName == "IEnumerator")
						{
							internalType = typeof(IEnumerator);
						}
						if(internalType != null)
						{
							foundOnce = true;
							return internalType;
						}

						internalType= AssemblyUtil.GetType(FullName);
					}
					catch(Exception)
					{
						internalType = null;
						//Suppress this exception
					}
					foundOnce = true;
				}
				return internalType;
			}
			
		}

		public string Name
		{
			set
			{
				interfaceName = value;
			}
			get
			{
				return interfaceName;
			}
		}

		public string Namespace
		{
			set
			{
				nameSpace = value;
			}
			get
			{
				return nameSpace;
			}
		}

		public bool IsEventInterface
		{
			set
			{
				isEvent = value;
			}
			get
			{
				return isEvent;
			}
		}

		public EventInterfaceType EventType
		{
			set
			{
				eventType = value;
			}
			get
			{
				return eventType;
			}
		}
	}
}
