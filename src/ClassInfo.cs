using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
	///<summary>
	///Class that holds information about a classs
	///</summary>
	public class ClassInfo : IDisposable
	{
		/// <summary>
		/// Overloaded GetIUNknownForObject to prevent
		/// duplication of null cheks
		/// </summary>
		/// <param name="inComInstance">Object to be processed</param>
		/// <returns>handle to the object</returns>
		static public IntPtr GetIUnknownForObject(Object inComInstance)
		{
			if(inComInstance != null)
			{
				return Marshal.GetIUnknownForObject(inComInstance);
			}
			else
			{
				return IntPtr.Zero;
			}
		}

		/// <summary>
		/// Override of release to prevent doing it when the pointer is empty
		/// </summary>
		/// <param name="handleToInstance">Instance to be released</param>
		/// <returns></returns>
		static public int Release(IntPtr handleToInstance)
		{
			if(handleToInstance != IntPtr.Zero)
			{
				return Marshal.Release(handleToInstance);
			}
			else
			{
				return 0;
			}
		}

		private object innerObject;
		private Type innerType;
		private bool isComType;
		private string classdetails;
		private string[] innerInterfaces;
		private string[] requiredInterfaces;
		private string[] eventInterfaces;
		private string objectContext = "ALL";
		private bool isCoCreatable;
		private bool isSingleTonClass;
		private string targetName;
		private string targetNameSpace;
		private string clsidString;
		private string appID;
		private string appIDDesc;
		private string progID;
		private string factoryName;
		private string nameForAlias;

		IConnectionPointContainer cPC = null;
		bool couldBecPC = true; //better performance
		IntPtr iUnknownPtr = IntPtr.Zero;

		///<summary>
		///Constructor that takes the instance as the only parameter
		///</summary>
		///<param name="inputInstance">The instance to be processed</param>
		public ClassInfo(Object inputInstance)
		{
			// A COM object, or an IComWrapper, holds an IUnknown reference that is released by
			// Dispose or the finalizer. For such objects innerType stays null.
			innerObject = inputInstance;
			
			if(inputInstance != null)
			{
				if(inputInstance is IComWrapper || Marshal.IsComObject(inputInstance))
				{
					isComType = true;
					iUnknownPtr = GetIUnknownForObject(inputInstance);
				}
				else
				{
					//Need to handle arrays appropriately

					try
					{
						//DotNet arrays need special handling
						//because, dot net arrays can't be woven in
						//to com interfaces that use safearrays
						if(inputInstance is System.Array)
						{
							//Map arrays to IList type, which is more general
							innerInterfaces = new string[]{"IList"};
							// Arrays get innerInterfaces preset to {"IList"}, so
							// FindImplementedInterfaces is not run for them and eventInterfaces
							// stays null.
							innerType = Type.GetType("System.Collections.IList");
						}
						else
						{
							innerType = inputInstance.GetType();
						}
					}
					catch(Exception)
					{
					}
				}
			}
		}

		///<summary>
		///Constructor that takes the type
		///</summary>
		///<param name="inType">The Type of class to be processed</param>
		public ClassInfo(Type inType)
		{
			// innerObject stays null here, so FindImplementedInterfaces reads the interfaces from
			// innerType. nameForAlias is preset, so NameForAlias never derives it.
			innerType = inType;

			nameForAlias = inType.FullName;
			isComType = ( inType.GetInterface("IComWrapper",false) != null ) ;
		}

		///<summary>
		///Finalize method for .Net to call
		///</summary>
		~ClassInfo()
		{
			Dispose(false);
		}

		///<summary>
		///Property to set the context that is being used
		///This is required because the interfaces to
		///get are dependant on the context, so the
		///WrapperGenerator uses a more rounded off view
		///of the interfaces ( even if they are not required )
		///We use ALL which brings in all the interfaces
		///</summary>
		public string ObjectContext
		{
			set
			{
				// A null value or an unknown context falls back to "ALL". Set this before
				// TargetNamespace is first read, because the namespace is cached.
				if ( value != null && ContextMap.Map[value] != null )
				{
					objectContext = value;
				}
				else
				{
					if(LogEvent.objectInfo.IsOn)
					{
						Log.LogWarning(LogEvent.objectInfo, "Invalid Object info : "+value+"\t Resetting to ALL");
					}
					objectContext = "ALL";
				}
				
			}
			get
			{
				return objectContext;
			}
		}
		
		///<summary>
		///Get the source type
		///</summary>
		public Type SourceType
		{
			get
			{
				return innerType;
			}
		}

		///<summary>
		/// Returns the unqualified target class name ( without Namespaces )
		///</summary>
		public string TargetClassName	
		{
			get
			{
				// When co-creatable, the name is rebuilt from progID on every get, and progID must
				// be non-null. Every "EVM" is removed, wherever it appears. For example,
				// "EVM.Foo.Bar" becomes "EVMFooBar" and then "FooBar".
				if(isCoCreatable)
				{
					targetName = progID.Replace(".","");
					//In all our cases CoClasses are created with an namesapce that has an EVM included in it
					//so the ProgID will always have the EVM, so we need to get rid of that
					targetName = targetName.Replace("EVM","");
				}
				
				//Find the name if there isn't a class assigned yet
				if(targetName == null)
				{
					// Otherwise the name is computed once and cached. This call also fills
					// requiredInterfaces and, if needed, eventInterfaces, which ToString prints
					// afterwards.
					FindRequiredInterfaces();

					StringBuilder builder = new StringBuilder();

					if(isComType)
					{
						targetName = "PureDotNet";
					}
					else
					{
						targetName = "COM";
					}

					for(int index = 0;index < requiredInterfaces.Length;index++)
					{
						builder.Append(requiredInterfaces[index]);
					}

					for(int index =0; eventInterfaces != null && index < eventInterfaces.Length;index++)
					{
						builder.Append(eventInterfaces[index]);
					}

					// The hash is printed as hex padded to 10 digits. For example, hash 255 with
					// prefix "COM" gives "COM00000000FF". string.GetHashCode is not guaranteed
					// stable across runtimes, so the name can differ between hosts.
					targetName = String.Format("{0}{1:X10}",targetName,builder.ToString().GetHashCode());
				}
				return targetName;
			}
		}

		///<summary>
		///Returns the namespace that is derived from the namespace where the class is defined.
		///This is to prevent collisions with other dlls and the patterns that we used
		///to implement a particular behavior.
		///</summary>
		public string TargetNamespace
		{
			get
			{
				// Computed once. objectContext is part of the namespace only for COM types.
				if(targetNameSpace == null)
				{
					StringBuilder builder = new StringBuilder();
			
					//Base Namespace
					builder.Append("Zentevik.EvvaVex.DynamicWrapper");

					//Place the objects based on context
					//the exact behavior depends on the underlying
					//usage pattern
					if(isComType)
					{
						builder.Append(".DotNetWrapper.");
						builder.Append(objectContext);
					}
					else
					{
						builder.Append(".COMWrapper");
						//We drameticall;y reduce the size of generated namespace
						//by selectively appending the elements
						//of the innter type's namespace
						string[] namespaces = innerType.Namespace.Split('.');
						for(int index = 0; index < namespaces.Length;index++)
						{
							switch(namespaces[index])
							{
								case "Zentevik":
									continue;
								case "EvvaVex" :
									continue;
								case "Pkg":
									continue;
								case "PKG":
									continue;
								case "Private":
									continue;
								case "Base":
									continue;
								case "System":
									continue;
							}
							builder.Append(".");
							builder.Append(namespaces[index]);
						}
					}

					Version wrapperDllVersion = typeof(ClassInfo).Assembly.GetName().Version;
					builder.AppendFormat(".M{0}.m{1}.R{2}.r{3}",wrapperDllVersion.Major, wrapperDllVersion.Minor, wrapperDllVersion.MajorRevision, wrapperDllVersion.MinorRevision);
					targetNameSpace = builder.ToString();
				}
				return targetNameSpace;
			}
		}

		internal string GeneratedType
		{
			get
			{
				// Cached on first use. Later changes to ProgID do not change it.
				if(factoryName == null)
				{
					StringBuilder builder = new StringBuilder(80);

					builder.Append(TargetNamespace);
					builder.Append(".");
					builder.Append(TargetClassName);

					factoryName = builder.ToString();

				}
				return factoryName;
			}
		}

		internal string NameForAlias
		{
			get
			{
				if(nameForAlias == null)
				{
					// Only the object constructor reaches this, because the Type constructor
					// presets the name.
					if(isComType)
					{
						nameForAlias = GeneratedType;
					}
					else
					{
						nameForAlias = innerObject.GetType().FullName;
					}

					
				}
				return nameForAlias;
			}
		}


		///<summary>
		///Property that returns the list of  interfaces exposed by this
		///class
		///If this is a COM class then this list is the same as the required interface list
		///If this is a .Net class then this list hold the user visible interfaces, not the actual
		///inetrfaces.
		///</summary>
		private string[] InnerInterfaces
		{
			get
			{
				if(innerInterfaces == null)
				{
					FindImplementedInterfaces();
				}
				return innerInterfaces;
			}
		}

		///<summary>
		///The list of interfaces that this class needs to function ( that is exposed by the underlying
		///COM class )
		///</summary>
		public IList RequiredInterfaces
		{
			get
			{
				if(requiredInterfaces == null)
				{
					FindRequiredInterfaces();
				}
				return requiredInterfaces;
			}
		}

		///<summary>
		///The list of Events that this class requires, i.e returns the underlying event sources
		///</summary>
		public IList EventInterfaces
		{
			// Not computed lazily. This is null until FindImplementedInterfaces has run, for
			// example through RequiredInterfaces or TargetClassName.
			get
			{
				return eventInterfaces;
			}
		}

		///<summary>
		///Returns true if this is a COM object
		///</summary>
		public bool IsComObject
		{
			get
			{
				return isComType;
			}
		}

		///<summary>
		///Property to set if this class requries to be cocreatable
		///</summary>
		public bool NeedCoCreateClass
		{
			set
			{
				isCoCreatable = value;
			}
			get
			{
				return isCoCreatable;
			}
		}

		///<summary>
		///Property to set if this class needs to be dealt with at a singleton
		///Note that this value is used only if NeedCocreateClass is set to true;
		///</summary>
		public bool NeedSingletonClass
		{
			set
			{
				isSingleTonClass = value;
			}
			get
			{
				return isSingleTonClass;
			}
		}

		///<summary>
		///Property to set the Application ID that identifies the hosting process
		///</summary>
		public string ApplicationID
		{
			set
			{
				appID = value;
			}
			get
			{
				return appID;
			}
		}

		///<summary>
		///Property to set the ProgID that identifies the class being CoCreated
		///</summary>
		public string ProgID
		{
			set
			{
				progID = value;
			}
			get
			{
				return progID;
			}
		}

		///<summary>
		///Property to set a description that will be used in the registration/deregistration process
		///</summary>
		public string AppIDDescription
		{
			set
			{
				appIDDesc = value;
			}
			get
			{
				return appIDDesc;
			}
		}

		///<summary>
		///Property to set the CLSID that identifies the class being CoCreated
		///</summary>
		public string CLSID
		{
			set
			{
				clsidString = value;
			}
			get
			{
				return clsidString;
			}
		}

		
		///<summary>
		///Private method that finds the interfaces that need to be implemnted
		///</summary>
		private void FindRequiredInterfaces()
		{
			// Interfaces missing from InterfaceMap add nothing. Null, empty and duplicate related
			// names are skipped, and the result is sorted.
			if(innerInterfaces == null)
			{
				FindImplementedInterfaces();
			}

			int total = InnerInterfaces.Length;
			
			ArrayList neededInterfaces = new ArrayList();

			for(int i =0; i < total;i++)
			{
				InterfaceInfo interfaceInfo = InterfaceMap.Map[innerInterfaces[i]];
				
				if(interfaceInfo != null)
				{
					string[] relatedInterfaces = interfaceInfo.RelatedInterfaces;

					for(int index = 0 ; index < relatedInterfaces.Length;index++)
					{
						if(!(relatedInterfaces[index]== null || relatedInterfaces[index].Equals("")
							 || neededInterfaces.Contains(relatedInterfaces[index])))
						{
							neededInterfaces.Add(relatedInterfaces[index]);
						}
					}
				}
			}
			neededInterfaces.Sort();
			requiredInterfaces = new string[neededInterfaces.Count];
			for(int i =0; i < neededInterfaces.Count;i++)
			{
				requiredInterfaces[i] =  neededInterfaces[i] as string;
			}
		}
		

		///<summary>
		///Private method that adds the interfaces to the 2 lists
		///passed as parameters, based on whether the interface is
		///an event interface or not
		///</summary>
		///<param name="listOfInterface">List of interfaces to be processed</param>
		///<param name="interfaceList">list of non event interfaces that will be collected</param>
		///<param name="eventInterfaceList">list of event interfaces that will be collected</param>
		private void AddFromList(string[] listOfInterface, ArrayList interfaceList,ArrayList eventInterfaceList)
		{
			if(listOfInterface == null)
				return;

			for(int index = 0; index < listOfInterface.Length;index++)
			{
				string listInterface = listOfInterface[index];
				InterfaceInfo interfaceInfo = InterfaceMap.Map[listInterface];
				
				if(interfaceInfo != null 
					&& interfaceInfo.InterfaceType != null)
				{
					if(interfaceInfo.IsEventInterface)
					{
						// The cast is tried once per instance. If it fails, cPC stays null and no
						// event interfaces are found for any later list.
						if(couldBecPC)
						{
							cPC = innerObject as IConnectionPointContainer;
							couldBecPC = false;
						}

						if(cPC != null)
						{
							ArrayList sourceList = EventSourceSinkMap.Map[interfaceInfo.Name];
							if(sourceList != null)
							{
								for(int sourceIndex = 0; sourceIndex < sourceList.Count; sourceIndex++)
								{
									string sourceName = (string)sourceList[sourceIndex];
									// Every source listed in EventSourceSinkMap must have an
									// InterfaceMap entry, or this line throws.
									Guid interfaceGUID = InterfaceMap.Map[sourceName].InterfaceType.GUID;
									IConnectionPoint point = null;
									try
									{
										// An exception is treated the same as finding no
										// connection point.
										cPC.FindConnectionPoint(ref interfaceGUID, out point);
									}catch(Exception)
									{}
									if(point != null)
									{
										// The event interface's own name is collected here, once,
										// however many sources match. The .NET branch collects the
										// source names instead.
										if(!eventInterfaceList.Contains(interfaceInfo.Name))
										{
											eventInterfaceList.Add(interfaceInfo.Name);
											point = null;
										}
									}
								}
							}
						}
					}
					else
					{
						Type interfaceType = interfaceInfo.InterfaceType;

						// A non-event interface is kept only if the COM object answers for its
						// GUID.
						if(interfaceType != null && ComUtils.SupportsInterface(innerObject, interfaceType.GUID) )
						{
							interfaceList.Add(GetPublicInterfaceName(listOfInterface[index]));
						}
					}
				}
			}
		}

		///<summary>
		///Private method that finds the interfaces that are supported by the inner Object
		///</summary>
		private void FindImplementedInterfaces()
		{
			ArrayList neededInterfaces = new ArrayList();
			ArrayList neededEventInterfaces = new ArrayList();

			
			// The COM path needs a live object. A COM type given only as a Type enumerates its
			// .NET interfaces instead.
			if(isComType && innerObject != null)
			{
				Context context = ContextMap.Map[objectContext];

				//Check to see what are the interfaces supported by the COM object
				//All the interfaces in the MInterface list will be supported
				//irrespective of the object
				//Add the interfaces that are defined by the class
				AddFromList(context.MandatoryInterfaces ,neededInterfaces,neededEventInterfaces);
				//Check to see if the object supports OptionalInterfaces
				//If the interfaces are supported add the interface to 
				//list.
				AddFromList(context.OptionalInterfaces , neededInterfaces , neededEventInterfaces);
				
				CheckForAdditionalInterfaces(neededInterfaces,neededEventInterfaces);
				
			}
			else
			{
				
				//Find the interfaces defined on the Object Type
				//When the inner object are derived from com objects, the .Net control is also
				//derrived from the same objects, thereby making it safe to enumerate it's 
				//interface and base implementation.
				if(innerObject != null)
				{
					innerType = innerObject.GetType();
				}

				// Only interfaces whose simple Name is a key in InterfaceMap count.
				foreach(Type item in innerType.GetInterfaces())
				{
					string name = item.Name;

					//We need only interfaces that are defined by us
					InterfaceInfo interfaceInfo = InterfaceMap.Map[name];

					if(interfaceInfo != null)
					{
						string itsName = GetPublicInterfaceName(interfaceInfo.Name);

						if(interfaceInfo.IsEventInterface)
						{
							if(EventSourceSinkMap.Map.ContainsEventIface(itsName))
							{
								ArrayList neededSources = EventSourceSinkMap.Map[itsName];
								for(int index = 0; neededSources != null && index < neededSources.Count;index++)
								{
									string source = neededSources[index] as string;
									if(!neededEventInterfaces.Contains(source))
									{
										neededEventInterfaces.Add(source);
									}
								}
							}
						}
						else if( 
							itsName.EndsWith("IByteOutputStream") ||
							itsName.EndsWith("IByteInputStream") ||
							itsName.IndexOf("Ipkg") == -1)
						{
							// Reached for names without "Ipkg", and for the two byte-stream
							// interfaces, which are kept regardless.
							if(!neededInterfaces.Contains(itsName))
							{
								neededInterfaces.Add(itsName);
							}
						}
					}
				}
			}

			neededInterfaces.Sort();
			neededEventInterfaces.Sort();
			innerInterfaces = (String[])neededInterfaces.ToArray(typeof(string));
			eventInterfaces = (String[])neededEventInterfaces.ToArray(typeof(string));
		}

		void CheckForAdditionalInterfaces(ArrayList neededInterfaces , ArrayList neededEventInterfaces)
		{
				//Check for other interfaces that are required by othe properties
				//in this context
				string[] additionalInterfaces = AdditionalInterfaceList.Interfaces as string[];

				int count = additionalInterfaces.Length;
				
				if(IsComObject)
				{
					AddFromList(additionalInterfaces ,neededInterfaces,neededEventInterfaces);
				}
				else
				{
					for(int i =0; i < count ; i++)
					{
						InterfaceInfo interfaceInfo = InterfaceMap.Map[additionalInterfaces[i]];

						if(interfaceInfo != null )
						{

							string itsName = GetPublicInterfaceName(interfaceInfo.Name);
							if(interfaceInfo.IsEventInterface)
							{
								if(EventSourceSinkMap.Map.ContainsEventIface(itsName))
								{
									ArrayList neededSources = EventSourceSinkMap.Map[itsName];
									for(int index = 0; neededSources != null && index < neededSources.Count;index++)
									{
										string source = neededSources[index] as string;
										if(!neededEventInterfaces.Contains(source))
											neededEventInterfaces.Add(source);
									}
								}
							}
							else if(
								itsName.EndsWith("IByteOutputStream") ||
								itsName.EndsWith("IByteInputStream") ||
								itsName.IndexOf("Ipkg") == -1)
							{
								if(!neededInterfaces.Contains(itsName))
								{
									neededInterfaces.Add(itsName);
								}
							}
						}
					}

				}
		}

		string GetPublicInterfaceName(string interfaceName)
		{
			// For .NET types, an "IPMS" name is replaced by its first related interface. Its map
			// entry must exist and have at least one related interface.
			bool interfaceIsPublic = interfaceName.StartsWith("IPMS");

			if(!isComType)
			{
				if(interfaceIsPublic)
				{
					interfaceName = InterfaceMap.Map[interfaceName].RelatedInterfaces[0];
				}
			}

			return interfaceName;
		}

		///<summary>
		///ToString() to provide a user friendly class summary
		///</summary>
		public override string ToString()
		{
			// Built once. TargetClassName is read before the lists so that they are already
			// filled, and values set after the first call do not appear.
			if(classdetails == null)
			{
				StringBuilder builder = new StringBuilder();
			
				if(innerObject != null)
				{
					builder.Append("Object type is :"+ innerObject.GetType().ToString());
				}

				if(innerType != null)
				{
					builder.Append("Inner type is : "+ innerType.ToString());
				}
				
				builder.Append("Inner class details :\n\tInner Object is a ");

				if(isComType)
				{
					builder.Append("COM component, ");
				}
				else
				{
					builder.Append(".Net object, ");

					if(isCoCreatable)
					{
						builder.Append("Requires a Cocreatable ");
						builder.Append(NeedSingletonClass?"Singleton":"Non Singleton");
						builder.Append("Class\n\t");
						builder.Append(" CLSID : ");
						builder.Append(clsidString);
						builder.Append(" PROGID : ");
						builder.Append(progID);
						builder.Append("\n\t");
					}
				}
				builder.Append("Target class name : ");
				builder.Append(TargetClassName);
				builder.Append(" Target namespace : ");
				builder.Append(TargetNamespace);

				builder.Append("\n\tExposing following interfaces");
				for(int index =0 ; innerInterfaces != null && index < innerInterfaces.Length; index++)
				{
					builder.Append("\n\t");
					builder.Append(innerInterfaces[index]);		
				}

				for(int index =0 ; eventInterfaces != null && index < eventInterfaces.Length; index++)
				{
					builder.Append("\n\t");
					builder.Append(eventInterfaces[index]);		
				}

				builder.Append("\nRequired interfaces:");
				for(int index =0 ; requiredInterfaces != null && index < requiredInterfaces.Length; index++)
				{
					builder.Append("\n\t");
					builder.Append(requiredInterfaces[index]);		
				}

				classdetails = builder.ToString();
			}

			return classdetails;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		void Dispose( bool isDisposing )
		{
			// The pointer is zeroed so that a later Dispose or finalizer run does not release it a
			// second time.
			if( iUnknownPtr != IntPtr.Zero )
			{
				Marshal.Release( iUnknownPtr );
				iUnknownPtr = IntPtr.Zero;
			}

			if(isDisposing)
				GC.SuppressFinalize(this);
		}
	}
}
