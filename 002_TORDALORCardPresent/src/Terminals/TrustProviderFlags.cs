/*
 * A [Flags] enum in which each member holds its own single bit, so members combine with bitwise
 * OR; for example, RevocationCheckChain | HashOnly gives 0x40 | 0x200 = 0x240.
 */
using System;

namespace TORDALOR.CardPresent.Terminals
{
  [Flags]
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
}
