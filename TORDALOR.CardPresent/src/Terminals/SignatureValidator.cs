/*
 * Checks whether a file on disk is signed by the same certificate as the assembly holding this
 * class. Validation has two gates: first Windows Authenticode verification through WinVerifyTrust,
 * then a comparison of certificate hashes. The file passes only if both gates pass, and each
 * rejection is logged with the file name.
 */
using System;
using System.Reflection;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using TORDALOR.CardPresent.Logging;
using System.IO;
using System.Runtime.InteropServices;

namespace TORDALOR.CardPresent.Terminals
{
    public class SignatureValidator : ISignatureValidator
    {
        private ILogger logger;

        [DllImport("Wintrust.dll", EntryPoint = "WinVerifyTrust")]
        private static extern uint WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);

        public SignatureValidator(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// The trust check runs first, so the certificate hashes are compared only for files that
        /// Windows already accepts.
        /// </summary>
        bool ISignatureValidator.Validate(string filePath)
        {
            this.logger.LogDebug("Validating assembly {0}", Path.GetFileName(filePath));

            if (IsTrusted(filePath))
            {
                var peerCert = X509Certificate.CreateFromSignedFile(filePath);
                // The reference certificate comes from this class's own assembly, so a file passes
                // only if it shares this library's signer.
                var selfCert = X509Certificate.CreateFromSignedFile(typeof(SignatureValidator).Assembly.Location);

                var equalSignature = peerCert.GetCertHashString() == selfCert.GetCertHashString();
                if (!equalSignature)
                    this.logger.LogInfo("Assembly {0} is signed with a different certificate than what is expected", Path.GetFileName(filePath));

                return equalSignature;
            }
            else
            {
                this.logger.LogInfo("Assembly {0} is not signed with a trusted certificate", Path.GetFileName(filePath));
                return false;
            }
        }

        /// <summary>
        /// Builds the action GUID and WINTRUST_DATA in unmanaged memory for the native call, and
        /// releases them when the using blocks end.
        /// </summary>
        private static uint WinVerifyTrust(string fileName)
        {
            Guid wintrust_action_generic_verify_v2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
            uint result = 0;
            using (WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO(fileName, Guid.Empty))
            using (UnmanagedPointer guidPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))),
            AllocMethod.HGlobal))
            using (UnmanagedPointer wvtDataPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA))),
                AllocMethod.HGlobal))
            {
                WINTRUST_DATA wvtData = new WINTRUST_DATA(fileInfo);
                IntPtr pGuid = guidPtr;
                IntPtr pWVTData = wvtDataPtr;
                // The native function takes raw pointers, so both values are copied into the
                // allocated buffers first.
                Marshal.StructureToPtr(wintrust_action_generic_verify_v2, pGuid, true);
                Marshal.StructureToPtr(wvtData, pWVTData, true);

                result = WinVerifyTrust(IntPtr.Zero, pGuid, pWVTData);
            }
            return result;
        }

        private static bool IsTrusted(string fileName)
        {
            // Only a zero result counts as trusted; any nonzero status code is treated as
            // untrusted.
            return (WinVerifyTrust(fileName) == 0);
        }
    }
}
