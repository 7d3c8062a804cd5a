/*
 * Finds terminal implementations among the DLLs in a module directory and hands them out by
 * terminal id. The file also holds the interop helpers the signature check relies on: a
 * WINTRUST_FILE_INFO struct for WinVerifyTrust, and a wrapper that frees unmanaged memory.
 * TerminalFactory scans when GetTerminal first reads its lazy value and skips files the signature
 * validator rejects. It then creates an instance of each type marked with TerminalAttribute that
 * implements ITerminal, paired with the attribute's TerminalId.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using TORDALOR.CardPresent.Terminals.Logging;
using System.Reflection;

namespace TORDALOR.CardPresent.Terminals
{
    #region Unmanaged structures
    
    /// <summary>
    /// Sequential layout with a Unicode charset, so the fields are marshalled in declaration order
    /// and the path as a wide-character string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct WINTRUST_FILE_INFO : IDisposable
    {
        public WINTRUST_FILE_INFO(String fileName, Guid subject)
        {
            // cbStruct carries the struct's own marshalled size, which the native call expects in
            // this field.
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            pcwszFilePath = fileName;
            // Only a non-empty subject GUID gets unmanaged memory. Dispose frees it only when the
            // pointer is non-zero, so the empty case needs no cleanup.
            if (subject != Guid.Empty)
            {
                pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                Marshal.StructureToPtr(subject, pgKnownSubject, true);
            }
            else 
                pgKnownSubject = IntPtr.Zero;
            hFile = IntPtr.Zero;
        }
        public uint cbStruct;

        [MarshalAs(UnmanagedType.LPTStr)]
        public String pcwszFilePath;

        public IntPtr hFile;
        public IntPtr pgKnownSubject;
        #region Dispose Members
        
        public void Dispose()
        {
            Dispose(true);
        }

        void Dispose(Boolean disposing)
        {
            if (pgKnownSubject != IntPtr.Zero)
            {
                Marshal.DestroyStructure(pgKnownSubject, typeof(Guid));
                Marshal.FreeHGlobal(pgKnownSubject);
            }
        }
        #endregion
    }

    /// <summary>
    /// Owns one block of unmanaged memory and frees it with the Marshal call that matches its
    /// AllocMethod. The finalizer frees the block if a caller never disposes it.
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

        private void Dispose(Boolean disposing)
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
                // Zeroing the pointer makes a second Dispose do nothing.
                m_ptr = IntPtr.Zero;
            }
            // After an explicit Dispose the memory is already freed, so finalization is
            // suppressed.
            if (disposing) GC.SuppressFinalize(this);
        }
        #region IDisposable Members
        
        /// <summary>
        /// Lets the wrapper be passed wherever an IntPtr is expected; after disposal it converts to
        /// IntPtr.Zero.
        /// </summary>
        public static implicit operator IntPtr(UnmanagedPointer ptr)
        {
            return ptr.m_ptr;
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
    #endregion

    internal class TerminalFactory : ITerminalFactory
    {
        private String moduleDirectory;
        private ISignatureValidator signatureValidator;
        private ILogService logger;
        /// <summary>
        /// Lazy stores the iterator that LoadTerminals returns, not a list of its results. Each
        /// enumeration of Value therefore repeats the scan, revalidating files and creating new
        /// terminal instances.
        /// </summary>
        private Lazy<IEnumerable<KeyValuePair<String, ITerminal>>> terminalModules;

        internal TerminalFactory(String moduleDirectory, ISignatureValidator signatureValidator, ILogService logger)
        {
            this.moduleDirectory = moduleDirectory;
            this.signatureValidator = signatureValidator;
            this.logger = logger;
            this.terminalModules = new Lazy<IEnumerable<KeyValuePair<string, ITerminal>>>(LoadTerminals);
        }

        private IEnumerable<KeyValuePair<String, ITerminal>> LoadTerminals()
        {
            logger.LogDebug("Loading files from {0}", moduleDirectory);
            var fileNames = Directory.GetFiles(moduleDirectory, "*.dll");
            foreach (var fileName in fileNames)

            {
                // The signature check runs before Assembly.LoadFrom, so a file that fails it is
                // never loaded by this code.
                if (!signatureValidator.Validate(fileName)) continue; // if not trusted, don't load assembly... continue to next DLL
                Assembly assembly;
                try { assembly = Assembly.LoadFrom(fileName); }
                catch (BadImageFormatException) { continue; } // not a .Net assembly
                // Only types carrying TerminalAttribute are considered; Count() and the foreach
                // below each run this query separately.
                var foundTerminals = assembly.GetTypes().Where(i => i.GetCustomAttribute<TerminalAttribute>() != null);
                if (foundTerminals.Count() == 0)
                    logger.LogInfo("No Terminals found in {0}", Path.GetFileName(fileName));
                foreach (var terminalClass in foundTerminals)
                {
                    // The interface lookup ignores case, and a marked type without ITerminal is
                    // skipped without any log entry.
                    if (terminalClass.GetInterface("ITerminal", true) != null)
                    {
                        // Activator.CreateInstance needs a public parameterless constructor; if it
                        // throws, the exception leaves the iterator and ends the scan. Only
                        // BadImageFormatException is caught above.
                        var terminalInstance = Activator.CreateInstance(terminalClass) as ITerminal;
                        var attribute = terminalClass.GetCustomAttribute<TerminalAttribute>();
                        logger.LogDebug("Found {0} in class {1}", attribute.TerminalId, terminalInstance.GetType().FullName);
                        yield return new KeyValuePair<String, ITerminal>(attribute.TerminalId, terminalInstance);
                    }
                }
            }
        }
        #region ITerminalFactory Members
        
        ITerminal ITerminalFactory.GetTerminal(String terminalId)
        {
            this.logger.LogDebug("Searching for terminal {0}", terminalId);
            // SingleOrDefault throws if two terminals share the id. When none match it returns a
            // default pair whose Value is null. Ids are compared with string ==, so case matters.
            var terminal = this.terminalModules.Value.SingleOrDefault(i => i.Key == terminalId).Value;
            this.logger.LogDebug("Terminal {0} {1} found", terminalId, terminal != null ? "was" : "was not");
            return terminal;
        }
        #endregion
    }
}
