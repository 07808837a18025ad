/*
 * Defines a certificate chain response deriving from BTResponse without extra members.
 */
using QuameLor.Core.Bluetooth.Model;
#nullable disable
namespace QuameLor.Core.Bluetooth.Responses
{
  public class BTGetCertificateChainResponse : BTResponse
  {
  }
}
