/*
 * Four UI choices numbered 1 through 4, so a zero value names no member.
 */
namespace TORDALOR.CardPresent.Terminals
{
  internal enum UiChoice
  {
    All = 1,
    NoUI = 2,
    NoBad = 3,
    NoGood = 4
  }
}
