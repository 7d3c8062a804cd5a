/*
 * Decides whether a DLL may be loaded. The file must pass Windows Authenticode verification
 * through WinVerifyTrust and be signed with the same certificate as the assembly running this
 * code. Validate runs the trust check first and compares certificates only for files that pass.
 * Each rejection is logged with the file name only.
 */
using System;
using System.IO;
using TORDALOR.CardPresent.Terminals.Logging;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using System.Runtime.InteropServices;

namespace TORDALOR.CardPresent.Terminals
{
    using uint32 = System.UInt32;

    public class SignatureValidator : ISignatureValidator
    {
        private ILogService logger;

        public SignatureValidator(ILogService logger)
        {
            this.logger = logger;
        }

        #region ISignatureValidator Members
        
        bool ISignatureValidator.Validate(String filePath)
        {
            logger.LogDebug("Validating assembly {0}", Path.GetFileName(filePath));
            if (IsTrusted(filePath))
            {
                var dllCertificate = X509Certificate.CreateFromSignedFile(filePath);
                var exeCertificate = X509Certificate.CreateFromSignedFile(Assembly.GetExecutingAssembly().Location);
                // Compares the hash strings of the file's signing certificate and this assembly's
                // certificate, so a file signed by a different trusted publisher still fails.
                var compatible = dllCertificate.GetCertHashString() == exeCertificate.GetCertHashString();
                if (!compatible)
                    logger.LogInfo("Assembly {0} is signed with a different certificate than what is expected",
                        Path.GetFileName(filePath));
                return compatible;
            }
            else
            {
                logger.LogInfo("Assembly {0} is not signed with a trusted certificate", Path.GetFileName(filePath));
                return false;
            }
        }
        #endregion

        #region Verification Helpers
        
        /// <summary>
        /// Builds the native arguments: the action GUID, and a WINTRUST_DATA wrapping a
        /// WINTRUST_FILE_INFO for the path. Each is copied into HGlobal memory owned by an
        /// UnmanagedPointer, so the nested using blocks free it all after the call returns.
        /// </summary>
        private static uint32 WinVerifyTrust(String fileName)
        {
            var WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
            uint32 retVal = 0;
            // Guid.Empty means no known subject, so the file info allocates no memory of its own.
            using (var fileInfo = new WINTRUST_FILE_INFO(fileName, Guid.Empty))
            {
                using (var guidStruct = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))), AllocMethod.HGlobal))
                {
                    using (var dataStruct = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA))), AllocMethod.HGlobal))
                    {
                        var data = new WINTRUST_DATA(fileInfo);
                        IntPtr pGuid = guidStruct;
                        IntPtr pData = dataStruct;
                        Marshal.StructureToPtr(WINTRUST_ACTION_GENERIC_VERIFY_V2, pGuid, true);
                        Marshal.StructureToPtr(data, pData, true);
                        // IntPtr.Zero is passed as the window handle.
                        retVal = WinVerifyTrust(IntPtr.Zero, (IntPtr)guidStruct, (IntPtr)dataStruct);
                    }
                }
            }
            return retVal;
        }

        [DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
        private static extern uint32 WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData );

        private static bool IsTrusted(String fileName)
        {
            var lStatus = WinVerifyTrust(fileName);
            // Zero is the success status; any other returned code counts as untrusted.
            return lStatus == 0;
        }
        #endregion
    }
}
