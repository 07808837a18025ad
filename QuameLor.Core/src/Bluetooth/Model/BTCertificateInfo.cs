/*
 * Declares an empty certificate information model with nullable annotations disabled.
 */
#nullable disable
namespace QuameLor.Core.Bluetooth.Model
{
  public class BTCertificateInfo
  {
  }
}
