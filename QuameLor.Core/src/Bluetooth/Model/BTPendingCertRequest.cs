/*
 * Declares a Bluetooth model type inheriting PSPendingRequest with no added members.
 */
using QuameLor.Core.PS;
#nullable disable
namespace QuameLor.Core.Bluetooth.Model
{
  public class BTPendingCertRequest : PSPendingRequest
  {
  }
}
