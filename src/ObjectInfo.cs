/*
 * Reads an XML description stored as a resource in the executing assembly and turns each
 * ObjectInfo element into a ClassInfo for a loaded .NET type, kept in a list that callers walk
 * through the Objects enumerator. All loading happens in the public constructor. The private
 * parameterless constructor means instances are only created with a resource name. Parsing is one
 * forward pass: attributes of ObjectInfo and InnerObject elements and any text content fill
 * pending local values. The ObjectInfo end tag then resolves the type, builds and stores the
 * ClassInfo, and clears the pending values for the next entry.
 */
using System;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Globalization;

using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.Stream;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
    #region ObjectInfo class (Loads the object information)

    public class ObjectInfo  
    {
		ArrayList objects;

        public IEnumerator Objects
        {
            get
            {
                return objects.GetEnumerator();
            }
        }

		/// <summary>
		/// Loads everything up front. Any exception from the parse is logged and swallowed, so a
		/// failed load leaves the list holding only the entries added before the failure, possibly
		/// none.
		/// </summary>
		public ObjectInfo(string resourceName)
		{
			if(objects == null)
			{
				objects = new ArrayList();

				// Load the information

				try
				{
                    this.LoadObjectInfo(resourceName);
				}
				catch(Exception e)
				{
					Log.LogFailed(LogEvent.objectInfo, "Reading the Object Infomation file Failed", e);
				}
			}
		}

		private ObjectInfo(){}
        
		/// <summary>
		/// Appends one ClassInfo to objects for each ObjectInfo element whose type can be resolved.
		/// Entries whose type cannot be found are logged and skipped.
		/// </summary>
		private void LoadObjectInfo(string resourceName)
		{
            Stream stream = ResourceUtil.GetResourceAsStream(resourceName, Assembly.GetExecutingAssembly());
			try
			{
				XmlTextReader xmlReader = new XmlTextReader(stream);
				// A null resolver keeps the reader from fetching external resources, such as DTDs,
				// that the document references.
				xmlReader.XmlResolver = null;
				// Whitespace-only nodes are dropped, so formatting between tags never reaches the
				// Text case and never overwrites typeName.
				xmlReader.WhitespaceHandling = WhitespaceHandling.None;            
				bool result = xmlReader.Read();
				ClassInfo analyzer = null;
	            bool isCoCreatableClass = false;
	            bool isSingleTon = false;
				string clsid = null;
				string appid = null;
				string appiddesc = null;
				string progid = null;
				string nameSpace = null;
				string assemblyPath = null;
				string typeName = null;
	            string objectContext = null;
			
				while(result)
				{				
					// A self-closing element is skipped whole. A self-closing ObjectInfo therefore
					// never produces an entry: its attributes are not read and no EndElement
					// follows it.
					if (!xmlReader.IsEmptyElement) 
					{					 	 
						switch (xmlReader.NodeType) 
						{
							case XmlNodeType.Element:		 
							
								switch (xmlReader.Name)
								{
									case "HideInterface":

										break;

									case "InnerObject":
								
										// Like progid, appid, object comtext any parameter can be specified

										if (xmlReader.HasAttributes)
										{
											// Moving onto the first attribute and continuing
											// bypasses the Read at the end of the loop, so the
											// next pass handles this attribute in the Attribute
											// case. InnerObject attributes fill the same pending
											// values as ObjectInfo attributes, so a later value
											// overwrites an earlier one.
											xmlReader.MoveToFirstAttribute();										
											continue;
										}										
										break;				
													
									case "ObjectInfo":

										analyzer = null;

										if (xmlReader.HasAttributes)
										{
											xmlReader.MoveToFirstAttribute();
											continue;
										}										
										break;

	                                // Attributes of HideInterface, Object and unknown elements are
	                                // never read, because only InnerObject and ObjectInfo step
	                                // onto their attributes.
	                                case "Object":

	                                    break;
	                                default:

	                                    break;                            
								}								
                
								break;

							case XmlNodeType.Attribute:
                    
								switch (xmlReader.Name)
								{
	                                case "IsCoCreatable":

	                                    // The match ignores case, so "True" or "TRUE" sets the
	                                    // flag. Any other value, or no attribute at all, leaves it
	                                    // false.
	                                    isCoCreatableClass = String.Compare(xmlReader.Value, "true", true, CultureInfo.InvariantCulture) == 0;                                   
	                                    break;
                                
	                                case "IsSingleTon":

	                                    isSingleTon = String.Compare(xmlReader.Value, "true", true, CultureInfo.InvariantCulture) == 0;
	                                    break;

	                                case "CLSID":

	                                    // Only leading and trailing CR, LF and space characters
	                                    // are trimmed; tabs stay.
	                                    clsid = xmlReader.Value.Trim("\r\n ".ToCharArray());
	                                    break;

	                                case "AppID":

	                                    appid = xmlReader.Value.Trim("\r\n ".ToCharArray());
	                                    break;

	                                case "AppIDDesc":

	                                    appiddesc = xmlReader.Value.Trim("\r\n ".ToCharArray());
	                                    break;

	                                case "ProgID":

	                                    progid = xmlReader.Value.Trim("\r\n ".ToCharArray());                                    
	                                    Log.LogInfo(LogEvent.unknown, "Read ProgID: " + progid);
	                                    break;

	                                case "NameSpace":

	                                    nameSpace = xmlReader.Value.Trim("\r\n ".ToCharArray());
	                                    break;

	                                case "Assembly":

	                                    assemblyPath = xmlReader.Value.Trim("\r\n ".ToCharArray());
	                                    break;

	                                case "ObjectContext":

	                                    objectContext = xmlReader.Value.Trim("\r\n ".ToCharArray());
	                                    break;								
								}
                    
								// Visits the element's remaining attributes one per pass. After
								// the last one, the Read at the end of the loop moves from the
								// attribute to the node that follows the element.
								if (xmlReader.MoveToNextAttribute())
								{
									continue;
								}
					
								break;

							case XmlNodeType.Text:

								// Each text node replaces typeName, so the last text seen before
								// the ObjectInfo end tag names the type, even when that text sits
								// inside a nested element.
								typeName = xmlReader.Value.Trim("\r\n ".ToCharArray());                            
								break;

							case XmlNodeType.EndElement:                
                
								switch (xmlReader.Name)
								{							
									case "HideInterface":
									case "InnerObject":

										break;
							
									case "ObjectInfo":
										Type type = null;
										Assembly assembly = null;

										try
										{
	                                        // When an Assembly attribute is given, the type is
	                                        // looked up only in that file; otherwise AssemblyUtil
	                                        // resolves it. The full name is NameSpace, a dot, then
	                                        // the text: for example, NameSpace A.B with text C
	                                        // gives A.B.C.
	                                        if (assemblyPath != null && assemblyPath.Length > 0)
	                                        {
	                                            assembly = Assembly.LoadFrom(assemblyPath);
	                                            type = assembly.GetType(nameSpace + "." + typeName);
	                                        }
	                                        else
	                                            // Without the file name, load from the current context

	                                            type = AssemblyUtil.GetType(nameSpace + "." + typeName);
										}
										catch (Exception e)
										{
											// A load failure is only logged. Because type is still
											// null, the check below reports the entry and skips
											// it.
											Log.LogInfoAlways(LogEvent.wrapperGenerator, "Error occured while reading " + resourceName , e);
	                                        assembly = null;
										}

	                                    if (type == null)
	                                    {
	                                        Log.LogNonRecoverableError(LogEvent.wrapperGenerator, "Cound not find assembly " + assemblyPath + " skipping the wrapper generation for object :" + typeName);                                        
	                                    }
	                                    else
	                                    {
	                                        // Analyse the class

	                                        analyzer = new ClassInfo(type);

	                                        // The entry is added before its properties are set.
	                                        // The list holds the same reference, so the values set
	                                        // afterwards are still seen through Objects.
	                                        objects.Add(analyzer);
	                                        analyzer.NeedCoCreateClass = isCoCreatableClass;                                        
	                                        analyzer.NeedSingletonClass = isSingleTon;

	                                        analyzer.ObjectContext = objectContext;
	                                        analyzer.ApplicationID = appid;
	                                        analyzer.ProgID = progid;
	                                        analyzer.AppIDDescription = appiddesc;
	                                        analyzer.CLSID = clsid;
	                                    }

	                                    // Pending values are cleared whether or not the type was
	                                    // found, so one ObjectInfo's attributes never carry over
	                                    // into the next entry.
	                                    isCoCreatableClass = false;
	                                    isSingleTon = false;
	                                    clsid = null;
	                                    appid = null;
	                                    appiddesc = null;
	                                    progid = null;
	                                    nameSpace = null;
	                                    assemblyPath = null;
	                                    typeName = null;
	                                    objectContext = null;
                                    
										break;

								}

								break;
					
							default:
								break;
						}
					}
	                result = xmlReader.Read();
				}       
			}
			finally
			{
				stream.Close();
			}
		}      		
    }
    #endregion
}
