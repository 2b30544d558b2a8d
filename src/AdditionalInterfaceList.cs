/*
 * Reads the text content of the embedded AdditionalInterfaces.xml resource into a sorted string
 * array on first access to Interfaces, and returns that array on every later access. The
 * initialized flag is tested again inside a lock on the type, so concurrent first callers load it
 * only once.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Reflection;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{

#region AdditionalInterfaceList

    public static class AdditionalInterfaceList
    {
        static string[] interfaceArray;
        static bool initialized;

        static void LoadAdditionalInterfaceList()
        {
            lock (typeof(AdditionalInterfaceList))
            {
                if (!initialized)
                {
                    ArrayList list = new ArrayList();

                    Stream stream = Utilities.NativeUtilities.Resources.GetManifestResourceStream(
                        Assembly.GetExecutingAssembly(), "AdditionalInterfaces.xml");
                    XmlTextReader reader = new XmlTextReader(stream);
                    reader.WhitespaceHandling = WhitespaceHandling.None;

                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            // Only text nodes are kept, so every text value at any depth becomes
                            // one entry and the markup is ignored. Whitespace nodes were already
                            // dropped by WhitespaceHandling.None.
                            case XmlNodeType.Text:
                                list.Add(reader.Value);
                                break;
                        }
                    }
                    stream.Close();
                    list.Sort();

                    interfaceArray = (string[])list.ToArray(typeof(string));

                    // Set only after the array is stored. If loading throws, it stays false and
                    // the next access retries.
                    initialized = true;
                }
            }
        }

        public static IList Interfaces
        {
            get
            {
                if (!initialized)
                    LoadAdditionalInterfaceList();

                return interfaceArray;
            }
        }
    }

#endregion

}
