using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Reflection;
using TORDALOR.CardPresent.Logging;

namespace TORDALOR.CardPresent.Terminals
{
    // https://msdn.microsoft.com/en-us/library/bb776957(VS.85).aspx
    // http://www.pinvoke.net/default.aspx/Structures/WINTRUST_FILE_INFO.html
    [StructLayout(LayoutKind.Sequential)]
    internal struct WINTRUST_FILE_INFO : IDisposable
    {
        public uint cbStruct;

        /// <summary>
        /// pcwszFilePath.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pcwszFilePath;

        /// <summary>
        /// hFile
        /// </summary>
        public IntPtr hFile;

        /// <summary>
        /// pgKnownSubject
        /// </summary>
        public IntPtr pgKnownSubject;

        /// <summary>
        /// WINTRUST_FILE_INFO
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="subject">Subject</param>
        public WINTRUST_FILE_INFO(string fileName, Guid subject)
        {
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            pcwszFilePath = fileName;

            if (subject != Guid.Empty)
            {
                this.pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                Marshal.StructureToPtr(subject, this.pgKnownSubject, true);
            }
            else
            {
                pgKnownSubject = IntPtr.Zero;
            }
            hFile = IntPtr.Zero;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        private void Dispose(bool disposing)
        {
            // The memory has to be freed manually.
            if (pgKnownSubject != IntPtr.Zero)
            {
                Marshal.DestroyStructure(pgKnownSubject, typeof(Guid));
                Marshal.FreeHGlobal(pgKnownSubject);
            }
        }
    }

    /// <summary>
    /// WINTRUST_DATA as WinVerifyTrust takes it, for one file, with no UI and no revocation check.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct WINTRUST_DATA
    {
        public uint cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public UiChoice dwUIChoice;
        public RevocationCheckFlags fdwRevocationChecks;
        public UnionChoice dwUnionChoice;
        public IntPtr pFile;
        public StateAction dwStateAction;
        public IntPtr hWVTStateData;
        public IntPtr pwszURLReference;
        public TrustProviderFlags dwProvFlags;
        public UIContext dwUIContext;
        public IntPtr pSignatureSettings;

        /// <summary>
        /// Copies the file info into unmanaged memory that the WinVerifyTrust call reads through pFile.
        /// </summary>
        public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
        {
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
            pPolicyCallbackData = IntPtr.Zero;
            pSIPClientData = IntPtr.Zero;
            dwUIChoice = UiChoice.NoUI;
            fdwRevocationChecks = RevocationCheckFlags.None;
            dwUnionChoice = UnionChoice.File;
            pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            Marshal.StructureToPtr(fileInfo, pFile, false);
            dwStateAction = StateAction.Ignore;
            hWVTStateData = IntPtr.Zero;
            pwszURLReference = IntPtr.Zero;
            dwProvFlags = TrustProviderFlags.Safer;
            dwUIContext = UIContext.Execute;
            pSignatureSettings = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Handles the allocation and deallocation of unmanaged memory.
    /// </summary>
    internal sealed class UnmanagedPointer : IDisposable
    {
        private IntPtr m_ptr;
        private AllocMethod m_meth;

        internal UnmanagedPointer(IntPtr ptr, AllocMethod method)
        {
            m_meth = method;
            m_ptr = ptr;
        }

        ~UnmanagedPointer()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (m_ptr != IntPtr.Zero)
            {
                if (m_meth == AllocMethod.HGlobal)
                {
                    Marshal.FreeHGlobal(m_ptr);
                }
                else if (m_meth == AllocMethod.CoTaskMem)
                {
                    Marshal.FreeCoTaskMem(m_ptr);
                }

                m_ptr = IntPtr.Zero;
            }

            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        // Replicate the behavior of a real pointer.
        public static implicit operator IntPtr(UnmanagedPointer ptr)
        {
            return ptr.m_ptr;
        }
    }

    /// <summary>
    /// Factory class for creating and retrieving an instance of an ITerminal module
    /// </summary>
    /// <remarks>
    /// For reasons of being able to find and enumerate .Net dlls in the module directory
    /// the assemblies are loaded using LoadFrom instead of LoadFile. This has the added benefit
    /// of resolving dependent assemblies in the same directory as the module. Resolving dependent
    /// assemblies excludes x32/x64 subfolders. 
    /// </remarks>
    internal class TerminalFactory : ITerminalFactory
    {
        /// <summary>
        /// Directory where terminal modules exist
        /// </summary>
        private string moduleDirectory;

        /// <summary>
        /// Signature validator to validate self signed code against the corp TORDALOR cert
        /// </summary>
        private ISignatureValidator signatureValidator;

        private ILogger logger;

        /// <summary>
        /// Collection of terminals defined in the module directory
        /// </summary>
        private Lazy<IEnumerable<KeyValuePair<string, ITerminal>>> terminalModules;

        internal TerminalFactory(String moduleDirectory, ISignatureValidator signatureValidator, ILogger logger)
        {
            this.moduleDirectory = moduleDirectory;
            this.signatureValidator = signatureValidator;
            this.logger = logger;

            this.terminalModules = new Lazy<IEnumerable<KeyValuePair<String, ITerminal>>>(() => LoadTerminals());
        }

        private IEnumerable<KeyValuePair<String, ITerminal>> LoadTerminals()
        {
            this.logger.LogDebug("Loading files from {0}", this.moduleDirectory);

            // only scan .Net modules
            foreach (var file in Directory.GetFiles(this.moduleDirectory, "*.dll"))
            {
                if (this.signatureValidator.Validate(file))
                {
                    // load this dll into the current AppDomain so that
                    // references can be Reflected on and assemblies can be resolved
                    // to support the x86/x64 versions executing on its own
                    Assembly moduleAssembly;
                    try { moduleAssembly = Assembly.LoadFrom(file); }
                    catch (BadImageFormatException) { continue; }

                    var terminalTypes = from i in moduleAssembly.GetTypes()
                                        where i.GetCustomAttribute<TerminalAttribute>() != null
                                        select i;
                    if (terminalTypes.Count() == 0)
                        this.logger.LogInfo("No Terminals found in {0}", Path.GetFileName(file));

                    foreach (var terminalType in terminalTypes)
                    {
                        // if the type inherits from ITerminal then all is good
                        if (terminalType.GetInterface("ITerminal", true) != null)
                        {
                            ITerminal terminalInstance = Activator.CreateInstance(terminalType) as ITerminal;

                            var attributeInfo = terminalType.GetCustomAttribute<TerminalAttribute>();

                            if (attributeInfo != null)
                            {
                                this.logger.LogDebug("Found {0} in class {1}", attributeInfo.TerminalId, terminalInstance.GetType().FullName);
                                yield return new KeyValuePair<String, ITerminal>(attributeInfo.TerminalId, terminalInstance);
                            }
                            else
                            {
                                this.logger.LogDebug("null attribute object");
                                yield return new KeyValuePair<String, ITerminal>("", terminalInstance);
                            }
                        }
                    }
                }
            }
        }

        ITerminal ITerminalFactory.GetTerminal(String terminalId)
        {
            this.logger.LogDebug("Searching for terminal {0}", terminalId);
            ITerminal selectedTerminal = null;
            selectedTerminal = (from i in this.terminalModules.Value
                          where i.Key == terminalId
                          select i).SingleOrDefault().Value;

            this.logger.LogDebug("Terminal {0} {1} found", terminalId, selectedTerminal != null ? "was" : "was not");

            return selectedTerminal;
        }
    }
}
