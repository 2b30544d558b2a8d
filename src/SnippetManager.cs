/*
 * Finds C# snippet text stored as manifest resources in the assembly that defines this class and
 * locates named #region blocks inside it. Resource names are built from an interface's full name
 * or from a ProgID. Callers get a StreamReader, or null when no such resource exists. They then
 * pass that reader to FindSnippet, which rewinds it on every call, so one reader can be searched
 * for several regions.
 */
using System;
using Zentevik.EvvaVex.Private.Base.Utilities.NativeUtilities;
using System.Text;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using System.IO;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
	public static class SnippetManager
	{
		static Assembly thisAssembly = typeof(SnippetManager).Assembly;
		public static StreamReader GetSnippetReader(Type iface)
		{
			return GetSnippetReader(iface.FullName);
		}
        
		/// <summary>
		/// Looks up the resource "Snippet.SpecialConstructor." plus the ProgID and returns null
		/// when it is absent.
		/// </summary>
		public static StreamReader GetSpcialConstuctorReader(string progID)
		{			
			string snippetName = "Snippet.SpecialConstructor." + progID;
			System.IO.Stream snippetStream = Resources.GetManifestResourceStream(thisAssembly, snippetName);
			
			if (snippetStream != null)
			{
				return new StreamReader(snippetStream);
			}
			return null;
		}
		
        /// <summary>
        /// Builds the resource name from the parts of the dotted interface name. For example,
        /// System.Collections.IList has three parts and no "Private" third part, so it takes the
        /// DotNetWrapper branch and appends no parts there. The IList case then adds
        /// ".Utilities.IOrderedCollection" and the Impl suffix, giving
        /// "Snippet.DotNetWrapper.Utilities.IOrderedCollectionImpl.cs".
        /// </summary>
        public static StreamReader GetSnippetReader(string ifaceFullName)
        {            
            StringBuilder snippetName = new StringBuilder("Snippet.");            
            string[] splitStr = ifaceFullName.Split('.');            
            int splitStrlength = splitStr.Length;

            // These three interface names take the DotNetWrapper branch even when their third part
            // is "Private".
            bool adjustment = (splitStr[splitStrlength - 1] == "IByteInputStream") ||
                              (splitStr[splitStrlength - 1] == "IByteOutputStream") ||
                              (splitStr[splitStrlength - 1] == "IDICOMROIDToFileName");

            // For names like A.B.Private.C.D.E.F.IFoo, the parts from index 6 on are kept, giving
            // "Snippet.ComWrapper.F.IFooImpl.cs". A name with two or fewer parts gets neither
            // prefix and becomes "Snippet.Impl.cs".
            if (splitStrlength > 2 && splitStr[2] == "Private" && !adjustment)
            {
                snippetName.Append("ComWrapper");
                
                for (int strCount = 6; strCount < splitStr.Length; strCount++)
                {
                    snippetName.AppendFormat(".{0}", splitStr[strCount]);
                }
            }
            else if (splitStr.Length > 2)
            {                
                snippetName.Append("DotNetWrapper");
                for (int strCount = 4; strCount < splitStr.Length; strCount++)
                {
                    snippetName.AppendFormat(".{0}", splitStr[strCount]);
                }            
            }

            if (ifaceFullName == "System.Collections.IList")
            {
                snippetName.Append(".Utilities.IOrderedCollection");
            }
            else if (ifaceFullName == "System.Collections.IEnumerator")
            {
                snippetName.Append(".Utilities.IEnumerator");
            }
                                    
            snippetName.Append("Impl.cs");
			
			string file = snippetName.ToString();
			System.IO.Stream snippetStream = Resources.GetManifestResourceStream(thisAssembly, file);
			
			if (snippetStream != null)
			{
				return new StreamReader(snippetStream);
			}
			return null;
		}
		
		/// <summary>
		/// Returns true with indentSpaces set to the column of "#region" on the matching line, and
		/// leaves the reader just after that line. On false, indentSpaces only reflects the last
		/// line read and carries no meaning.
		/// </summary>
		public static bool FindSnippet(StreamReader snippetReader, string regionName, out int indentSpaces)
		{
			indentSpaces = 0;
			
			if (snippetReader == null)
			{				
				return false;
			}
			
			// Spaces on both sides stop "Foo" from matching "FooBar". They also mean a region line
			// must have a space after the name to match.
			string regionStart = " " + regionName + " ";

			// Both the reader's buffer and the base stream are reset so each search starts from
			// the top. This requires a seekable stream.
			snippetReader.DiscardBufferedData();
			snippetReader.BaseStream.Seek(0, SeekOrigin.Begin);
			string buffer;
			while((buffer = snippetReader.ReadLine()) != null)
			{
				indentSpaces = buffer.IndexOf("#region");
				if (indentSpaces >= 0)
				{
					if (buffer.IndexOf(regionStart) >= 0)
					{
						return true;
					}
				}			
			}
						
			return false;
		}		
	}
}
