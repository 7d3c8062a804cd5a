/*
 * File is set explicitly to 1, so Catalog, Blob, Signer and Cert implicitly take 2 through 5.
 */
namespace TORDALOR.CardPresent.Terminals
{
  internal enum UnionChoice
  {
    File = 1,
    Catalog,
    Blob,
    Signer,
    Cert
  }
}
