/*
 * Turns a ClassInfo description into a compiled wrapper class and hands back a delegate that
 * creates instances of it. GetWrapper first looks in an in-process cache, then for an existing dll
 * on disk. Only while holding a machine-wide named mutex does it call GenerateCode, which fills
 * the per-instance namespaceDef and classDef from base-wrapper choices and text snippets, and then
 * Compile, which reads those two fields and writes the dll. The resulting type gets a
 * DynamicMethod-based creator stored in the static loadedTypes cache. The mutex, reference list
 * and compiler provider are static and shared by all instances.
 */
using System;
using System.Collections.Generic;

using System.Text;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.CodeDom;
using System.CodeDom.Compiler;

using Zentevik.EvvaVex.Private.Base.Utilities;
using Microsoft.CSharp;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Base.Com2Dotnet;
using System.Security.Principal;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Threading;
using System.Security.Permissions;
using System.Security;

using Zentevik.EvvaVex.Private.Base.Utilities.NativeUtilities;


namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{

#region WrapperCodeGenerator

    /// <summary>
    /// CodeGenerator class to generate Wrapper for the type whose information is passed using sourceObject.
    /// The generated code is compiled into a dll in the wrapper directory, the file name is defined by the
    /// target namespace and class name present in the sourceobject.
    /// </summary>

    public class WrapperCodeGenerator
    {
        /// <summary>
        /// Kept private so that every instance is built through a constructor that receives a
        /// ClassInfo, which GenerateCode and Compile dereference.
        /// </summary>
        private WrapperCodeGenerator()
        {
        }

        ///
        /// <summary>
        /// This mutex is to make sure only one wrapper is being build at a given time.
        /// </summary>
        /// 
        private const String mutexName = "Global\\MutexForCOMWrapper";
        /// <summary>
        /// Quoted, semicolon-terminated assembly paths built lazily by DllReferences. Null means
        /// the list has not been built yet or was reset through the setter.
        /// </summary>
        private static string dllNames = null;
        /// <summary>
        /// Root output folder, set by the static constructor and copied into each new instance's
        /// wrapperDir by its field initializer.
        /// </summary>
        private static string defaultWrapperDir;
        /// <summary>
        /// Handle on the machine-wide mutex named by mutexName. The Global prefix places it in the
        /// global kernel namespace, so processes in other sessions share it. GetWrapper holds it
        /// while checking for, generating and compiling a dll.
        /// </summary>
        private static Mutex mutexForWrapper;

        /// <summary>
        /// Static field initializers, including forceInInstall and loadedTypes, run before this
        /// body. If opening the mutex fails, the exception escapes here and surfaces as
        /// TypeInitializationException, and the class stays unusable for the rest of the process.
        /// CreateDirectory does nothing when the folder already exists.
        /// </summary>
        static WrapperCodeGenerator() {
            CreateOrOpenExistingMutex();
            defaultWrapperDir = NativeConfiguration.GeneratedAssembliesPath;
            Directory.CreateDirectory(defaultWrapperDir);
        }

        ///
        /// <summary>
        /// Opens the global mutex, or creates it with access for everyone when it does not exist yet.
        /// When the current account has no access to an existing mutex, the access is granted to it first.
        /// </summary>

        private static void CreateOrOpenExistingMutex()
        {
            bool createdNew = false;

            // Synchronize and Modify are the only rights WaitOne and ReleaseMutex need, so an
            // account holding just those succeeds on this first attempt.
            try
            {
                // this works well if the current account has full control on the mutex
                mutexForWrapper = Mutex.OpenExisting(mutexName,
                    MutexRights.Synchronize | MutexRights.Modify);
            }
            catch (UnauthorizedAccessException)
            {
                // the current account doesn't have permission to
                // get full control on the mutex object
                Mutex temporaryMutex = Mutex.OpenExisting(mutexName,
                    MutexRights.ReadPermissions | MutexRights.ChangePermissions);
                // Reached when the mutex exists but this account may not wait on it. The handle
                // opened above with ReadPermissions and ChangePermissions is used only to rewrite
                // the mutex's access list. If ChangePermissions is refused too, that OpenExisting
                // throws and nothing here catches it.
                MutexSecurity mutexSecurity = temporaryMutex.GetAccessControl();
                String userName = Environment.UserDomainName + "\\" + Environment.UserName;
                MutexAccessRule rule = new MutexAccessRule(userName,
                                          MutexRights.Modify |
                                          MutexRights.Synchronize,
                                          AccessControlType.Deny);
                // remove the deny access to any one and
                mutexSecurity.RemoveAccessRule(rule);
                // Deny entries take precedence over Allow ones, so the matching Deny is removed
                // before this Allow rule for the same rights is added. The changed list takes
                // effect only when SetAccessControl writes it back.
                rule = new MutexAccessRule(userName,
                                          MutexRights.Modify |
                                          MutexRights.Synchronize,
                                          AccessControlType.Allow);
                mutexSecurity.AddAccessRule(rule);
                temporaryMutex.SetAccessControl(mutexSecurity);
                // The temporary handle is closed once the list is saved. The reopen below then
                // asks for the same rights as the first attempt.
                temporaryMutex.Close();
                // opening the mutex now should work.
                mutexForWrapper = Mutex.OpenExisting(mutexName,
                                    MutexRights.Modify |
                                    MutexRights.Synchronize);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // the mutex does not exist yet, so it is created
                // with access for everyone
                MutexSecurity mutexSecurity = new MutexSecurity();
                // The mutex does not exist yet, so it is created with Modify and Synchronize
                // granted to ConfigUtil.EveryOne, letting later processes under other accounts
                // take the first path. initiallyOwned is false, so creating it does not acquire
                // it. If another process creates it in between, this constructor opens that one
                // instead and the given security is not applied.
                MutexAccessRule rule = new MutexAccessRule(ConfigUtil.EveryOne,
                                          MutexRights.Modify |
                                          MutexRights.Synchronize,
                                          AccessControlType.Allow);
                mutexSecurity.AddAccessRule(rule);
                mutexForWrapper =
                    new Mutex(false, mutexName, out createdNew, mutexSecurity);
            }
            catch (Exception)
            {
                // Any other failure propagates with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Stores the source, logs it when the wrapperGenerator event is on, and chooses the output
        /// subfolder. subDir is an instance field with no initializer, so it is null here for every
        /// new object. A null sourceObject is not rejected: unless forceInInstall is set, the
        /// IsComObject read throws, and the exception is logged and rethrown.
        /// </summary>
        public WrapperCodeGenerator(ClassInfo sourceObject)
        {
            try
            {
                sourceClass = sourceObject;

                if (LogEvent.wrapperGenerator.IsOn && sourceClass != null)
                {
                    Log.LogInfo(LogEvent.wrapperGenerator, sourceClass.ToString());
                }

                if (subDir == null)
                {
                    // With the FroceDllsToInstallDir setting on, the subfolder is a single
                    // backslash, so paths become wrapperDir, then separators, then the file name.
                    // The return skips the default choice below.
                    if (forceInInstall)
                    {
                        subDir = @"\";
                        Log.LogInfoAlways(LogEvent.wrapperGenerator, "Forcing the dll generation to install dir");
                        return;
                    }
                    // Wrappers around COM objects go to DynamicWrappers\DotNetWrapper and all
                    // others to DynamicWrappers\COMWrapper, both under wrapperDir.
                    subDir = sourceClass.IsComObject ? "DynamicWrappers\\DotNetWrapper" : "DynamicWrappers\\COMWrapper";
                }
            }
            catch (Exception e)
            {
                Log.LogUserRecoverableError(LogEvent.wrapperGenerator, "Code generator could not be initialized", e);
                throw;
            }
        }

        /// <summary>
        /// The one-argument constructor runs first, so these assignments replace its subDir choice
        /// and the static default wrapperDir. This includes a forced install-dir value.
        /// </summary>
        public WrapperCodeGenerator(ClassInfo sourceObject, String outputDir, String outputSubDir) :
            this(sourceObject)
        {
            wrapperDir = outputDir;
            subDir = outputSubDir;
        }

        /// <summary>
        /// keepGeneratedFiles lets Compile keep the generated .cs and .pdb temporary files even
        /// when code-compiler logging is off.
        /// </summary>
        public WrapperCodeGenerator(ClassInfo sourceObject, String outputDir, String outputSubDir, Boolean keepGeneratedFiles) :
            this(sourceObject, outputDir, outputSubDir)
        {
            keepFiles = keepGeneratedFiles;
        }

        /// <summary>
        /// Returns a delegate that calls the wrapper's parameterless constructor, or null when the
        /// wrapper cannot be produced; exceptions are logged and not rethrown. The whole lookup and
        /// any generation run inside lock(loadedTypes), so within one process only one wrapper is
        /// built at a time. mutexForWrapper does the same across processes.
        /// </summary>
        public CreateObjectInstance GetWrapper()
        {
            string typeName = null;
            string dllFile = null;
            string nameSpaceClassName = null;
            CreateObjectInstance objectFromName = null;

            try
            {
                nameSpaceClassName = sourceClass.NameForAlias;
                lock (loadedTypes)
                {
                    // A class needing a COM-creatable wrapper skips the cache. Since its creator
                    // is never stored below, every such call redoes the file check and returns
                    // null, and the call matters only for producing or loading the dll. Otherwise
                    // a cached NameForAlias entry is returned at once.
                    if (sourceClass.NeedCoCreateClass || !loadedTypes.TryGetValue(nameSpaceClassName, out objectFromName))
                    {
                        StringBuilder tempString = new StringBuilder();
                        tempString.Append(sourceClass.GeneratedType);
                        tempString.Append(".dll");
                        // GeneratedType plus .dll, e.g. Ns.Cls gives Ns.Cls.dll. Compile names its
                        // output TargetNamespace.TargetClassName.dll, so a generated file is found
                        // here on later calls only when the two names agree.
                        typeName = tempString.ToString();

                        tempString = new StringBuilder();
                        tempString.Append(wrapperDir);
                        tempString.Append("\\");
                        tempString.Append(subDir);
                        tempString.Append("\\");
                        tempString.Append(typeName);
                        // For wrapperDir C:\gen and subDir DynamicWrappers\COMWrapper this gives
                        // C:\gen\DynamicWrappers\COMWrapper\Ns.Cls.dll.
                        dllFile = tempString.ToString();
                        
                        Assembly asmInstance = null;

                        Type objectType = null;

                        // An existing dll is loaded without taking the mutex. GetType returns null
                        // when the assembly lacks GeneratedType, which leads to the failure branch
                        // below.
                        if (File.Exists(dllFile))
                        {
                            asmInstance = Assembly.LoadFrom(dllFile);
                            objectType = asmInstance.GetType(sourceClass.GeneratedType);
                        }
                        else
                        {
                            try
                            {
                                // WaitOne blocks until no other process or thread holds the mutex.
                                // An AbandonedMutexException means the previous owner ended
                                // without releasing it; ownership has still passed to this thread,
                                // so the work goes on.
                                mutexForWrapper.WaitOne();
                            }
                            catch (AbandonedMutexException)
                            {
                            }
                            try
                            {
                                // this has to be checked again since we may have had to wait
                                // for all others to finish
                                if (File.Exists(dllFile))
                                {
                                    asmInstance = Assembly.LoadFrom(dllFile);
                                    objectType = asmInstance.GetType(sourceClass.GeneratedType);
                                }
                                else
                                {
                                    //Try to generate wrapper
                                    Log.LogDebug(LogEvent.wrapperGenerator, "Trying to generate wrapper dynamically");

                                    // Compile runs only after GenerateCode has filled namespaceDef
                                    // and classDef. If generation failed, objectType stays null.
                                    if (GenerateCode())
                                    {
                                        objectType = Compile();
                                    }
                                }
                            }
                            finally
                            {
                                // Released in finally so that a throwing Compile or load does not
                                // leave other processes blocked. The exception then reaches the
                                // outer catch.
                                mutexForWrapper.ReleaseMutex();
                            }
                        }
                        if (null != objectType && !sourceClass.NeedCoCreateClass)
                        {
                            // GetInstanceCreator returns null when the type has no public
                            // parameterless constructor, and that null is cached too. Later calls
                            // then return null from the dictionary without loading again.
                            objectFromName = GetInstanceCreator(objectType);
                            // write into dictionary (cache) so it can be fast next time
                            loadedTypes[nameSpaceClassName] = objectFromName;
                        }
                        else
                        {
                            // The NeedCoCreateClass case always lands here, even when the type
                            // loaded, so only the other case is logged as a failure.
                            if (!sourceClass.NeedCoCreateClass)
                                Log.LogFailed(LogEvent.wrapperGenerator, "Could not generate Wrapper... returned type is NULL");
                            objectType = null;
                        }
                    }
                }
            }
            catch (Exception t)
            {
                // The failure is logged with its message and stack trace and then swallowed. The
                // method returns objectFromName as it stood, which is null unless the failure came
                // after it was set.
                StringBuilder tempString = new StringBuilder();
                tempString.Append("Exception occured while trying to get Wrapper class name or ");
                tempString.Append("could not get a namespace for Wrapper class");
                tempString.Append("\n");
                tempString.Append("Error Message : ");
                tempString.Append(t.Message);
                tempString.Append("\n");
                tempString.Append("Stack Trace : ");
                tempString.Append(t.StackTrace);

                Log.LogFailed(LogEvent.wrapperGenerator, tempString.ToString(), t);

                nameSpaceClassName = null;
            }
            return objectFromName;
        }

        /// <summary>
        /// Builds the extra reference list once, from those assemblies referenced by the Snippet
        /// dll whose names start with the same prefix as this namespace. For two such references
        /// the value looks like "C:\a\A.dll";"C:\b\B.dll"; and Compile appends it right after its
        /// own /r: entry, so together they form one semicolon-separated reference list. The setter
        /// replaces the list, and setting null makes the next read rebuild it.
        /// </summary>
        public static string DllReferences
        {
            get
            {
                if (null == dllNames)
                {
                    StringBuilder tempString = new StringBuilder();
                    Assembly baseAssembly = AssemblyUtil.Load("Zentevik.EvvaVex.Private.Base.Com2Dotnet.Snippet.dll");
                    AssemblyName[] referencedAssemblies = baseAssembly.GetReferencedAssemblies();
                    foreach (AssemblyName referencedName in referencedAssemblies)
                    {
                        if (referencedName.Name.StartsWith("Zentevik.EvvaVex"))
                        {
                            // Each matching reference is loaded to learn its Location on disk. A
                            // reference that cannot be loaded throws out of the getter, and
                            // dllNames stays null.
                            Assembly referencedAssembly = Assembly.Load(referencedName);
                            tempString.Append("\"");
                            tempString.Append(referencedAssembly.Location);
                            tempString.Append("\";");
                        }
                    }
                    dllNames = tempString.ToString();
                }
                return dllNames;
            }
            set
            {
                dllNames = value;
            }
        }

        /// <summary>
        /// A constant, so when debug information is off Compile always passes /optimize+.
        /// </summary>
        private const bool OptimizeCode = true;
        /// <summary>
        /// Rebuilds namespaceDef and classDef from sourceClass in this order: base class, optional
        /// constructor, interface snippets, event wiring, and then either COM registration members
        /// or a private Dummy method. If any step throws, it logs and returns false. The fields may
        /// then hold a partial class, which GetWrapper does not compile.
        /// </summary>
        private bool GenerateCode()
        {
            bool success = true;
            
            try
            {
                classDef = new CodeTypeDeclaration(sourceClass.TargetClassName);

                // Set the namespace property of the code document to the namespace you
                // want to use.
                namespaceDef = new CodeNamespace(sourceClass.TargetNamespace);

                // Add the class definition to the namespace definition
                namespaceDef.Types.Add(classDef);

                classDef.IsClass = true;
                // Make the class public.
                classDef.TypeAttributes = TypeAttributes.Public;

                // The base class goes into BaseTypes before AddInterfaceDefs and
                // AddEventDelegation append interfaces, because C# requires the base class to come
                // first in a base list. Names are plain strings, resolved only when the code is
                // compiled against the imports and the references Compile passes.
                if (sourceClass.IsComObject)
                {
                    //Derive from the Pure wrapper
                    //Since this wrapper will always have the same name no need to check for the source object
                    classDef.BaseTypes.Add("PureDotnetBaseWrapper");

                    namespaceDef.Imports.Add(new CodeNamespaceImport("Zentevik.EvvaVex.Private.Base.Utilities"));
                }
                else if (sourceClass.NeedSingletonClass)
                {
                    classDef.BaseTypes.Add("ComSingletonBaseWrapper");
                }
                else
                {
                    classDef.BaseTypes.Add("ComBaseWrapper");
                }

                // Only wrappers around COM objects get this explicit empty public constructor.
                // GetInstanceCreator later needs a public parameterless constructor on the
                // compiled type.
                if (sourceClass.IsComObject)
                    AddConstructorForPureWrapper();

                //AdditionalCode
                AddInterfaceDefs();

                // Add the event delegation
                AddEventDelegation();

                if (sourceClass.NeedCoCreateClass)
                {
                    DecorateCOMClass();
                }
                else
                {
                    CodeMemberMethod memMeth = new CodeMemberMethod();
                    memMeth.Name = "Dummy";
                    memMeth.Attributes = MemberAttributes.Private;
                    classDef.Members.Add(memMeth);
                }
            }
            catch (Exception t)
            {
                Log.LogFailed(LogEvent.wrapperGenerator, "Code Generation is failed!!!", t);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Creator cache keyed by sourceClass.NameForAlias and shared by all instances. GetWrapper
        /// reads and writes it only while holding lock(loadedTypes). The 100 is an initial
        /// capacity, not a limit.
        /// </summary>
        static internal Dictionary<string, CreateObjectInstance> loadedTypes = new Dictionary<string, CreateObjectInstance>(100);
        /// <summary>
        /// Empty parameter list used to ask GetConstructor for the parameterless constructor.
        /// </summary>
        static Type[] noArgs = new Type[0];
        /// <summary>
        /// Emits a DynamicMethod whose IL is just newobj on the parameterless constructor followed
        /// by ret, giving a delegate that is cheaper to call than reflection. Owning it by
        /// classType with skipVisibility true lets the IL reach that type's members without access
        /// checks. GetConstructor with an empty array finds only a public instance constructor.
        /// Without one, the method logs at debug level and returns null.
        /// </summary>
        private CreateObjectInstance GetInstanceCreator(Type classType)
        {
            DynamicMethod createObjectMethod = new DynamicMethod("DynamicCreateInstance" + classType.FullName,
                typeof(object), null, classType, true);
            ConstructorInfo constructorInfo = classType.GetConstructor(noArgs);
            if (constructorInfo == null)
            {
                Log.LogDebug(LogEvent.unknown, "Could not find the public constructor for class " + classType.Name);
                return null;
            }
            ILGenerator il = createObjectMethod.GetILGenerator();
            il.Emit(OpCodes.Newobj, constructorInfo);
            il.Emit(OpCodes.Ret);
            return (CreateObjectInstance)createObjectMethod.CreateDelegate(typeof(CreateObjectInstance));
        }

        /// <summary>
        /// Read once at type initialisation from the FroceDllsToInstallDir boolean setting, default
        /// false. Every instance created later sees the same value.
        /// </summary>
        static bool forceInInstall = Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping.Wall.RootGetBoolean("FroceDllsToInstallDir", false);

        private void AddConstructorForPureWrapper()
        {
            CodeConstructor cCons = new CodeConstructor();
            cCons.Name = sourceClass.TargetClassName;
            cCons.Attributes = MemberAttributes.Public;
            classDef.Members.Add(cCons);
        }

        // properties
        protected static CodeDomProvider CodeCompiler
        {
            // One CSharpCodeProvider is created on first use and reused for every later compile in
            // the process.
            get
            {
                if (codeProvider == null)
                {
                    codeProvider = new CSharpCodeProvider();
                }

                return codeProvider;
            }
        }

        /// <summary>
        /// Compiles the namespaceDef filled by GenerateCode into
        /// TargetNamespace.TargetClassName.dll under wrapperDir\subDir, loads it, and returns
        /// GeneratedType from it. Returns null when compilation reports errors or the type is
        /// missing. Temporary files are removed afterwards, except the .cs and .pdb files when they
        /// are to be kept.
        /// </summary>
        private Type Compile()
        {
            // generate the assembly here...
            CompilerResults cr = null;

            Log.LogDebug(LogEvent.wrapperGenerator, "Code geneation is successful, now trying compilation");

            // Compile the snippet
            CodeCompileUnit ccUnit = new CodeCompileUnit();
            ccUnit.Namespaces.Add(namespaceDef);

            CompilerParameters cp = new CompilerParameters();
            // The assembly is written to disk, so GetWrapper and other processes find it with
            // File.Exists next time.
            cp.GenerateInMemory = false;

            // Path for the temporary files:
            String destinationDir = wrapperDir + "\\" + subDir;
            Directory.CreateDirectory(destinationDir);
            // Turning on code-compiler logging both adds debug information and keeps the generated
            // source and symbols.
            bool includeDebugInformation = LogEvent.codeCompiler.IsOn;
            cp.IncludeDebugInformation = includeDebugInformation;
            bool keepFilesCopy = keepFiles || includeDebugInformation;
             
            // Temporary files, such as the generated source, are created in the output folder
            // itself. The collection's keep flag follows keepFilesCopy.
            TempFileCollection tfcDeleteFiles = new TempFileCollection(destinationDir, keepFilesCopy);
            cp.TempFiles = tfcDeleteFiles;

            // OptimizeCode is constant true, so one of the two branches below always replaces this
            // builder, and the options begin with either the debug switches or /optimize+.
            StringBuilder codeOptions = new StringBuilder(@"/t:library ");
            if (includeDebugInformation)
            {
                codeOptions = new StringBuilder(@" /debug+ /debug:full ");
            }
            else if (OptimizeCode)
            {
                codeOptions = new StringBuilder(@" /optimize+ ");
            }

            // With debug off and InstallDir C:\App, the options read /optimize+ "/lib:C:\App\."
            // /r:"path of this assembly"; followed by the DllReferences entries. The install
            // folder is thus searched for references, and this assembly plus DllReferences are
            // referenced.
            codeOptions.Append("\"/lib:");
            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            codeOptions.Append(NativeConfiguration.InstallDir + "\\.\" ");
            codeOptions.Append("/r:\"");
            codeOptions.Append(thisAssembly.Location);
            codeOptions.Append("\";");
            codeOptions.Append(DllReferences);
            cp.CompilerOptions = codeOptions.ToString();
            Log.LogDebug(LogEvent.wrapperGenerator, "Compiler Options " + codeOptions.ToString());

            // Same naming as the generated class, e.g. namespace Ns and class Cls give Ns.Cls.dll
            // in destinationDir.
            string outputDLLName = sourceClass.TargetNamespace + "." + sourceClass.TargetClassName;
            cp.OutputAssembly = destinationDir + "\\" + outputDLLName + ".dll";
            
            cr = CodeCompiler.CompileAssemblyFromDom(cp, ccUnit);
            
            Type returnedType = null;

            // On errors every entry is logged together with the source ClassInfo, the dll is not
            // loaded, and returnedType stays null.
            if (cr.Errors.Count != 0)
            {
                // There was an error..
                StringBuilder tempString = new StringBuilder();
                tempString.Append(" Generation of Wrapper failed with following Errors:\n");

                for (int i = 0; i < cr.Errors.Count; i++)
                {
                    tempString.Append("\t");
                    tempString.Append(cr.Errors[i].ToString());
                    tempString.Append("\n");
                }
                tempString.Append("\tTotal Errors: ");
                tempString.Append(cr.Errors.Count);
                tempString.Append("\nReturning null\n");
                tempString.Append("SourceObject : ");
                tempString.Append(sourceClass.ToString());
                Log.LogFailed(LogEvent.codeCompiler, tempString.ToString());
            }
            else
            {
                // GetType yields null if GeneratedType differs from the namespace and class name
                // just compiled.
                string dllFile = cp.OutputAssembly;
                Assembly asmInstance = Assembly.LoadFrom(dllFile);
                returnedType = asmInstance.GetType(sourceClass.GeneratedType);
            }

            // Every temp file is deleted, except .cs and .pdb files when keepFilesCopy is set.
            // Delete failures, such as a file still in use, are ignored so they do not replace the
            // compile result with an exception.
            foreach (String fileToDelete in cp.TempFiles)
            {
                string tempFileExtension = Path.GetExtension(fileToDelete);
                bool keepFile = keepFilesCopy && (tempFileExtension == ".cs" || tempFileExtension == ".pdb");
                if (!keepFile) try
                    {
                        File.Delete(fileToDelete);
                    }
                    catch (Exception) { }
            }

            if (LogEvent.codeCompiler.IsOn)
            {
                StringBuilder tempString = new StringBuilder();
                tempString.Append("Wrapper Informations : Inner Object is ");
                tempString.Append(sourceClass.IsComObject ? "COM component" : "MCS component");
                tempString.Append(" return type is ");
                tempString.Append(null != returnedType ? returnedType.ToString() : " Not Generated! ");
                Log.LogInfo(LogEvent.wrapperGenerator, tempString.ToString());
            }
            return returnedType;
        }
        /// <summary>
        /// Makes the class creatable through COM by adding ComVisible(true), ClassInterface(None),
        /// a Guid from CLSID and a ProgId, plus static register and unregister methods and a public
        /// constructor. Attribute and helper names are emitted as text and must resolve against the
        /// imports and references used at compile time.
        /// </summary>
        private void DecorateCOMClass()
        {
            // Notice, we need to expose the object to COM.

            // This attribute is for comvisible
            CodeAttributeDeclaration declarationAttrib = new CodeAttributeDeclaration("ComVisible");
            declarationAttrib.Arguments.Add(new CodeAttributeArgument(new CodePrimitiveExpression(true)));
            classDef.CustomAttributes.Add(declarationAttrib);

            // Notice, we should not be able to create it using late-binding.
            declarationAttrib = new CodeAttributeDeclaration("ClassInterface");
            declarationAttrib.Arguments.Add(new CodeAttributeArgument(new CodeSnippetExpression("ClassInterfaceType.None")));
            classDef.CustomAttributes.Add(declarationAttrib);

            // Add the GUID attribute
            declarationAttrib = new CodeAttributeDeclaration("Guid");
            declarationAttrib.Arguments.Add(new CodeAttributeArgument(new CodePrimitiveExpression(sourceClass.CLSID)));
            classDef.CustomAttributes.Add(declarationAttrib);

            // Add the ProgId attribute
            declarationAttrib = new CodeAttributeDeclaration("ProgId");
            declarationAttrib.Arguments.Add(new CodeAttributeArgument(new CodePrimitiveExpression(sourceClass.ProgID)));
            classDef.CustomAttributes.Add(declarationAttrib);

            // Create and add the registration methods
            // This adds the registration function
            CodeMemberMethod registerFunc = new CodeMemberMethod();
            // The method body is built from snippet lines that read together as one call:
            // CustomRegistration.ComRegisterFunction(true, "{CLSID}", "{AppID}", "description");
            // so the Add order must stay as written. Braces are added around CLSID here but not in
            // the Guid attribute above.
            registerFunc.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            registerFunc.Name = "COMRegisterFunction";
            registerFunc.Parameters.Add(new CodeParameterDeclarationExpression("Type", "type"));
            registerFunc.CustomAttributes.Add( new CodeAttributeDeclaration( "ComRegisterFunction" ) );
            registerFunc.Comments.Add( new CodeCommentStatement( "<summary> Method to do custom registration.</summary>" ,true ) );
            registerFunc.Statements.Add(new CodeSnippetStatement("CustomRegistration.ComRegisterFunction("));
            registerFunc.Statements.Add(new CodeSnippetStatement("    true,"));

            StringBuilder tempString = new StringBuilder();

            tempString.Append("    \"{");
            tempString.Append(sourceClass.CLSID);
            tempString.Append("}\",");

            registerFunc.Statements.Add(new CodeSnippetStatement(tempString.ToString()));

            tempString = new StringBuilder();
            tempString.Append("    \"{");
            tempString.Append(sourceClass.ApplicationID);
            tempString.Append("}\",");
            registerFunc.Statements.Add(new CodeSnippetStatement(tempString.ToString()));
            // string.Format places AppIDDescription between quotes and closes the call with );
            registerFunc.Statements.Add(new CodeSnippetStatement(
                string.Format("    \"{0}\");", sourceClass.AppIDDescription)));

            classDef.Members.Add(registerFunc);


            // This adds the UnRegistration method
            // this adds the UnRegister(comreg) method
            registerFunc = new CodeMemberMethod();
            // The unregister method emits the same call to ComRegisterFunction, with false as its
            // first argument in place of true.
            registerFunc.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            registerFunc.Name = "COMUnregisterFunction";
            registerFunc.Parameters.Add(new CodeParameterDeclarationExpression("Type", "type"));
            registerFunc.CustomAttributes.Add( new CodeAttributeDeclaration( "ComUnregisterFunction" ) );
            registerFunc.Comments.Add( new CodeCommentStatement( "<summary> Method to do custom registration.</summary>" ,true ) );
            registerFunc.Statements.Add(new CodeSnippetStatement("CustomRegistration.ComRegisterFunction("));
            registerFunc.Statements.Add(new CodeSnippetStatement("    false,"));

            tempString = new StringBuilder();

            tempString.Append("    \"{");
            tempString.Append(sourceClass.CLSID);
            tempString.Append("}\",");

            registerFunc.Statements.Add(new CodeSnippetStatement(tempString.ToString()));

            tempString = new StringBuilder();
            tempString.Append("    \"{");
            tempString.Append(sourceClass.ApplicationID);
            tempString.Append("}\",");
            registerFunc.Statements.Add(new CodeSnippetStatement(tempString.ToString()));
            registerFunc.Statements.Add(new CodeSnippetStatement(
                string.Format("    \"{0}\");", sourceClass.AppIDDescription)));

            classDef.Members.Add(registerFunc);

            // GetSpcialConstuctorReader gives a reader on a special-constructor snippet for the
            // ProgID, or null. With null, a fixed constructor body is emitted instead.
            StreamReader streamIn = SnippetManager.GetSpcialConstuctorReader(sourceClass.ProgID);
            CodeConstructor cCons = new CodeConstructor();
            cCons.Attributes = MemberAttributes.Public;
            cCons.Name = sourceClass.TargetClassName;
            int iLen;

            // Read the snippet
            // This part is supposed to add a public ctor.
            if (streamIn == null)
            {
                // Notice, when adding something to the file, notice that the Code Generator
                // puts the this one level more to sort of indent...
                cCons.Statements.Add(new CodeSnippetStatement("try {"));
                // The generated body resolves SourceType.FullName through AssemblyUtil.GetType.
                // Only when ComUtils.callContextIsExternalCOMActivation() is true does it store a
                // new instance in PureDotnetObject. Any exception is passed to
                // ComUtils.LogUnexpectedError and thrown.
                cCons.Statements.Add(new CodeSnippetStatement("    System.Type objectType = null;"));
                cCons.Statements.Add(new CodeSnippetStatement("    objectType = AssemblyUtil.GetType("));
                // The format wraps the full type name in quotes and closes the GetType call, e.g.
                // Ns.Impl becomes "Ns.Impl");
                cCons.Statements.Add(new CodeSnippetStatement(string.Format("        {0}{1}{2});",
                    '"', sourceClass.SourceType.FullName, '"')));
                cCons.Statements.Add(new CodeSnippetStatement("    if (ComUtils.callContextIsExternalCOMActivation()) {"));
                cCons.Statements.Add(new CodeSnippetStatement("        PureDotnetObject ="));
                cCons.Statements.Add(new CodeSnippetStatement("            Activator.CreateInstance(objectType);"));
                cCons.Statements.Add(new CodeSnippetStatement("    }"));
                cCons.Statements.Add(new CodeSnippetStatement("} catch (System.Exception t) {"));
                cCons.Statements.Add(new CodeSnippetStatement("    throw ComUtils.LogUnexpectedError(t, true);"));
                cCons.Statements.Add(new CodeSnippetStatement("}"));
            }
            else
            {
                // Lines after the Required namespace marker, up to one containing #endregion,
                // become imports exactly as read. Unlike AddRequiredImports, they are not trimmed
                // and using and semicolons are not removed.
                if (SnippetManager.FindSnippet(streamIn, "Required namespace", out iLen))
                {
                    string readLine = streamIn.ReadLine();
                    // namespace snippet lines are added now
                    while (-1 == readLine.IndexOf("#endregion"))
                    {
                        namespaceDef.Imports.Add(new CodeNamespaceImport(readLine));
                        readLine = streamIn.ReadLine();
                    }
                }

                // The AdditionalCode search uses the same reader after the namespace lines were
                // consumed. Each line until #endregion becomes a constructor statement verbatim.
                if (SnippetManager.FindSnippet(streamIn, "AdditionalCode", out iLen))
                {
                    string readLine = streamIn.ReadLine();
                    // constructor snippet lines are added now
                    while (-1 == readLine.IndexOf("#endregion"))
                    {
                        cCons.Statements.Add(new CodeSnippetStatement(readLine));
                        readLine = streamIn.ReadLine();
                    }
                }
            }


            classDef.Members.Add(cCons);

            // Singleton wrappers also get a CPMSSingletonProxy attribute with no arguments.
            if (sourceClass.NeedSingletonClass)
            {
                declarationAttrib = new CodeAttributeDeclaration(
                    "CPMSSingletonProxy");

                classDef.CustomAttributes.Add(declarationAttrib);
            }
        }

        /// <summary>
        /// Turns using lines in a type's snippet region into namespace imports. A line is trimmed
        /// and kept only if it contains using, is not a // comment, and mentions neither Snippet
        /// nor Com2Dotnet.Ipms.; then using and semicolons are removed and any trailing // comment
        /// is cut off. E.g. "  using System.IO; // streams" becomes " System.IO // streams", then "
        /// System.IO ", then System.IO.
        /// </summary>
        private void AddRequiredImports(Type inType, string regionName)
        {
            // Read the snippet
            StreamReader streamIn = SnippetManager.GetSnippetReader(inType.FullName);
            int iLen;

            if (streamIn != null && SnippetManager.FindSnippet(streamIn, regionName, out iLen))
            {
                string readLine = streamIn.ReadLine();
                while (-1 == readLine.IndexOf("#endregion"))
                {
                    // The snippet.Addcode function does not seem to remove trailing blanks and tabs
                    // Adding the name space.
                    readLine = readLine.Trim(" \t\n".ToCharArray());
                    if (readLine.IndexOf("using") != -1 && !readLine.StartsWith("//") && -1 == readLine.IndexOf("Snippet") && -1 == readLine.IndexOf("Com2Dotnet.Ipms."))
                    {
                        readLine = readLine.Replace("using", "");

                        readLine = readLine.Replace(";", "");

                        if (readLine.IndexOf("//") != -1)
                        {
                            readLine = readLine.Substring(0, readLine.IndexOf("//"));
                        }
                        namespaceDef.Imports.Add(new CodeNamespaceImport(readLine.Trim()));
                    }
                    readLine = streamIn.ReadLine();
                }
                // The Brokering namespace is imported whenever the region was found, even if the
                // region held no using lines.
                AddImportStatement("Zentevik.EvvaVex.Private.Base.Utilities.Brokering", namespaceDef.Imports);
            }
        }

        /// <summary>
        /// Adds each RequiredInterfaces entry, looked up in InterfaceMap.Map, as a base type,
        /// together with its snippet imports and its AdditionalCode and AdditionalClass regions.
        /// Nothing is added when RequiredInterfaces is not a string array, nor for a name whose map
        /// entry or type is null.
        /// </summary>
        private void AddInterfaceDefs()
        {
            //Add Required Interfaces
            string[] reqInterfaces = sourceClass.RequiredInterfaces as string[];

            if (null != reqInterfaces)
            {
                // Here we are decorating the class to be decleared... Making the source class
                // by adding another base class.
                for (int i = 0; i < reqInterfaces.Length; i++)
                {
                    InterfaceInfo reqInterfaceInfo = InterfaceMap.Map[reqInterfaces[i]];

                    if (reqInterfaceInfo != null && reqInterfaceInfo.InterfaceType != null)
                    {
                        // this is base class
                        Type requiredInterfaceType = reqInterfaceInfo.InterfaceType;
                        if (!sourceClass.IsComObject)
                        {
                            // The leading newline and spaces only lay out the generated base list
                            // one entry per line. Non-COM wrappers name the interface by its full
                            // name; COM-object wrappers use the short name, which must then
                            // resolve through the imports.
                            classDef.BaseTypes.Add("\n        " + requiredInterfaceType.FullName);
                        }
                        else
                        {
                            string interfaceName = requiredInterfaceType.Name;
                            if (requiredInterfaceType.Name == "IEnumerator")
                            {
                                // IEnumerator is written as System.Collections.IEnumerator, so it
                                // resolves without depending on the imports.
                                interfaceName = "System.Collections.IEnumerator";
                            }
                            classDef.BaseTypes.Add("\n        " + interfaceName);
                        }

                        AddRequiredImports(requiredInterfaceType, "Required namespace");
                        AddInterfaceCode(requiredInterfaceType, "AdditionalCode");
                        AddInterfaceCode(requiredInterfaceType, "AdditionalClass");

                        // Snippets for the other implemented interfaces must be added here.
                        if (requiredInterfaceType.Name.EndsWith("IByteOutputStream"))
                        {
                            // An output-stream interface also pulls in IByteInputStream, and an
                            // input-stream one pulls in IByteOutputStream. The partner is added by
                            // short name with its imports and AdditionalClass region, but not its
                            // AdditionalCode region.
                            Type otherStreamType = InterfaceMap.Map["IByteInputStream"].InterfaceType;
                            classDef.BaseTypes.Add("\n        " + otherStreamType.Name);

                            AddRequiredImports(otherStreamType, "Required namespace");
                            AddInterfaceCode(otherStreamType, "AdditionalClass");
                        }
                        else if (requiredInterfaceType.Name.EndsWith("IByteInputStream"))
                        {
                            Type otherStreamType = InterfaceMap.Map["IByteOutputStream"].InterfaceType;
                            classDef.BaseTypes.Add("\n        " + otherStreamType.Name);

                            AddRequiredImports(otherStreamType, "Required namespace");
                            AddInterfaceCode(otherStreamType, "AdditionalClass");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// COM-object wrappers implement each event interface and receive its AdditionalClass
        /// members. All other wrappers get a ComSourceInterfaces attribute listing the event
        /// interfaces, plus the same members.
        /// </summary>
        private void AddEventDelegation()
        {
            string[] eventInt = sourceClass.EventInterfaces as string[];

            if (sourceClass.IsComObject)
            {
                // we cannot add event delegation attribute to the CoClass as managed code 
                // since it is a pure C# therefore we need an interface to add the
                // event delegation
                for (int i = 0; eventInt != null && i < eventInt.Length; i++)
                {
                    // Imports come from the snippet of the interface type, while members come from
                    // the snippet keyed by the map entry's FullName. The interface is then added
                    // by its short name.
                    InterfaceInfo reqInterfaceInfo = InterfaceMap.Map[eventInt[i]];

                    CodeTypeMemberCollection ctc = new CodeTypeMemberCollection();

                    AddRequiredImports(reqInterfaceInfo.InterfaceType, "Required namespace");

                    AddRegionCode(reqInterfaceInfo.FullName, "AdditionalClass", ctc);

                    classDef.BaseTypes.Add("\n        " + reqInterfaceInfo.Name);
                    classDef.Members.AddRange(ctc);
                }
            }
            else
            {
                if (eventInt != null && eventInt.Length > 0)
                {
                    // ComSourceInterfaces attribute is optional if the managed COM-callable
                    //  class implements or derives from [ComVisibleAttribute(true)] 
                    // interfaces. CLR will use these interfaces as the default source 
                    // interfaces for a class.
                    CodeAttributeDeclaration cadEventInt = new CodeAttributeDeclaration("ComSourceInterfaces");
                    // Assembly-qualified names are joined with the two source characters backslash
                    // and zero, which the generated string literal turns into NUL separators, the
                    // form ComSourceInterfaces(string) takes.
                    StringBuilder tempString = new StringBuilder();
                    //adds the code to add the event delegation

                    try
                    {
                        for (int i = 0; i < eventInt.Length; i++)
                        {
                            InterfaceInfo reqInterfaceInfo = InterfaceMap.Map[eventInt[i]];

                            if (reqInterfaceInfo != null)
                            {
                                tempString.Append(reqInterfaceInfo.InterfaceType.AssemblyQualifiedName);
                                tempString.Append("\\0");

                                AddRequiredImports(reqInterfaceInfo.InterfaceType, "Required namespace");

                                CodeTypeMemberCollection ctc = new CodeTypeMemberCollection();
                                AddRegionCode(reqInterfaceInfo.FullName, "AdditionalClass", ctc);

                                classDef.Members.AddRange(ctc);
                            }
                        }

                        CodeAttributeArgument caaParamInt = new CodeAttributeArgument();
                        caaParamInt.Value = new CodeSnippetExpression(
                            string.Format("{0}{1}{2}", '"', tempString.ToString(0, Math.Max(0, tempString.Length - 2)), '"'));

                        cadEventInt.Arguments.Add(caaParamInt);
                        classDef.CustomAttributes.Add(cadEventInt);
                    }
                    catch (Exception t)
                    {
                        // A failure here is only a warning. The attribute is skipped if the error
                        // came before it was added, while members already added stay.
                        Log.LogWarning(LogEvent.wrapperGenerator, "Could not add Event delegation", t);
                        //An exception would throw if the specified implemented interface does not exist.
                    }
                }
            }
        }
        private static void AddImportStatement(string nameSpace, CodeNamespaceImportCollection nsc)
        {
            nsc.Add(new CodeNamespaceImport(nameSpace));
        }

        /// <summary>
        /// Copies the lines of a named snippet region into the class as raw members, keeping nested
        /// regions. regionStart counts open regions, starting at 1 for the one FindSnippet found;
        /// each line read adjusts it, and the loop stops before adding the line that closes the
        /// outer region. A region whose first line is #endregion adds nothing.
        /// </summary>
        private static void AddRegionCode(string interfaceName, string regionName,
            CodeTypeMemberCollection ctmc)
        {
            // Read the snippet
            StreamReader streamIn = SnippetManager.GetSnippetReader(interfaceName);
            int iLen = 0;

            if (streamIn != null && SnippetManager.FindSnippet(streamIn, regionName, out iLen))
            {
                string readLine = streamIn.ReadLine();
                int regionStart = 1;
                if (-1 != readLine.IndexOf("#endregion"))
                {
                    regionStart--;
                }
                else if (-1 != readLine.IndexOf("#region"))
                {
                    regionStart++;
                }
                // Lines longer than iLen have tabs expanded to four spaces and, unless they are
                // #endregion lines, their first iLen characters dropped. E.g. with iLen 4, a tab
                // followed by int x; (length 7) becomes four spaces plus int x; and then just int
                // x; Shorter lines are added unchanged, tabs included.
                while (regionStart > 0)
                {
                    //Additional code should be resambled taking care tabs are handled properly.
                    if (readLine.Length > iLen)
                    {
                        // Tabs are converted to spaces
                        readLine = readLine.Replace( "\t" , "    ");

                        if (-1 == readLine.IndexOf("#endregion"))
                        {
                            readLine = readLine.Substring(iLen);
                        }
                        //Indentation based on where the region tag finished is considered 
                    }
                    //The lines inside the region is added as a class member
                    ctmc.Add(new CodeSnippetTypeMember(readLine));
                    // Moving the next line
                    readLine = streamIn.ReadLine();
                    // The depth is updated for the next line before the loop test. For example,
                    // #region Inner raises it to 2; its #endregion drops it back to 1 and is still
                    // added; the final #endregion drops it to 0 and is left out.
                    if (-1 != readLine.IndexOf("#endregion"))
                    {
                        regionStart--;
                    }
                    else if (-1 != readLine.IndexOf("#region"))
                    {
                        regionStart++;
                    }
                }
            }
        }
        /// <summary>
        /// Appends the members of one snippet region, looked up by the type's full name, to the
        /// class being built.
        /// </summary>
        private void AddInterfaceCode(Type typeIn, string regionName)
        {
            CodeTypeMemberCollection ctmc = new CodeTypeMemberCollection();

            AddRegionCode(typeIn.FullName, regionName, ctmc);

            classDef.Members.AddRange(ctmc);
        }

        /// <summary>
        /// Set only by the four-argument constructor.
        /// </summary>
        private Boolean keepFiles = false;
        private ClassInfo sourceClass;
        /// <summary>
        /// classDef and namespaceDef are replaced on each GenerateCode call, and Compile and the
        /// snippet helpers read them in between.
        /// </summary>
        private CodeTypeDeclaration classDef;
        private CodeNamespace namespaceDef;
        private static CodeDomProvider codeProvider = null;
        /// <summary>
        /// Field initializers run before any constructor body, and the static constructor has
        /// already set defaultWrapperDir. This therefore starts at the configured
        /// generated-assemblies path until a three- or four-argument constructor replaces it.
        /// </summary>
        private string wrapperDir = defaultWrapperDir;
        private string subDir; // to create the output in the sub dir output

    }

#endregion

}
