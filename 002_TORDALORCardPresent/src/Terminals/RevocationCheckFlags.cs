/*
 * Revocation-check options, either None (0) or WholeChain (1), with explicit numeric values.
 */
namespace TORDALOR.CardPresent.Terminals
{
  internal enum RevocationCheckFlags
  {
    None = 0x00000000,
    WholeChain = 0x00000001
  }
}
