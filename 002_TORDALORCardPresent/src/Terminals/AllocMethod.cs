/*
 * Names the HGlobal and CoTaskMem allocation methods, with explicit values 0 and 1.
 */
namespace TORDALOR.CardPresent.Terminals
{
  internal enum AllocMethod
  {
    HGlobal = 0,
    CoTaskMem = 1
  }
}
