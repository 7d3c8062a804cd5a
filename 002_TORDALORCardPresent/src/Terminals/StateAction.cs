/*
 * Five state actions, Ignore through AutoCacheFlush, with explicit values 0 through 4 in declared
 * order.
 */
namespace TORDALOR.CardPresent.Terminals
{
  internal enum StateAction
  {
    Ignore = 0x00000000,
    Verify = 0x00000001,
    Close = 0x00000002,
    AutoCache = 0x00000003,
    AutoCacheFlush = 0x00000004
  }
}
