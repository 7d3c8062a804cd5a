// ReSharper disable InconsistentNaming

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace TORDALOR.CardPresent.Terminals
{
    /// <summary>
    /// Defines a contract for validating digital signatures
    /// </summary>
    public interface ISignatureValidator
    {
        /// <summary>
        /// Determines whether the specified file path is signed.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        bool Validate(string filePath);
    }
    
    /// <summary>
    /// Internal, so these enums serve only this assembly; with no explicit values, None is 0 and
    /// WholeChain is 1.
    /// </summary>
    internal enum RevocationCheckFlags
    {
        None,
        WholeChain
    }

    /// <summary>
    /// The values are explicit, running from 0 through 4.
    /// </summary>
    internal enum StateAction
    {
        Ignore = 0x00000000,
        Verify = 0x00000001,
        Close = 0x00000002,
        AutoCache = 0x00000003,
        AutoCacheFlush = 0x00000004
    }

    /// <summary>
    /// Each value is a single bit, so values can be combined with bitwise OR; for example,
    /// RevocationCheckChain | Safer gives 0x140.
    /// </summary>
    internal enum TrustProviderFlags
    {
        UseIE4Trust = 0x00000001,
        NoIE4Chain = 0x00000002,
        NoPolicyUsage = 0x00000004,
        RevocationCheckNone = 0x00000010,
        RevocationCheckEndCert = 0x00000020,
        RevocationCheckChain = 0x00000040,
        RecovationCheckChainExcludeRoot = 0x00000080,
        Safer = 0x00000100,
        HashOnly = 0x00000200,
        UseDefaultOSVerCheck = 0x00000400,
        LifetimeSigning = 0x00000800
    }

    /// <summary>
    /// Execute is 0 and Install is 1.
    /// </summary>
    internal enum UIContext
    {
        Execute,
        Install
    }

    internal enum UiChoice
    {
        /// <summary>
        /// Numbering starts at 1, so NoUI is 2, NoBad is 3 and NoGood is 4.
        /// </summary>
        All = 1,
        NoUI,
        NoBad,
        NoGood
    }

    internal enum UnionChoice
    {
        /// <summary>
        /// Starts at 1, so Catalog is 2, Blob is 3, Signer is 4 and Cert is 5.
        /// </summary>
        File = 1,
        Catalog,
        Blob,
        Signer,
        Cert
    }

    /// <summary>
    /// HGlobal is 0 and CoTaskMem is 1.
    /// </summary>
    internal enum AllocMethod
    {
        HGlobal,
        CoTaskMem
    }
}
