/*
 * Declares an abstract Bluetooth request base that only subclasses can construct.
 */
using Newtonsoft.Json;
#nullable disable
namespace QuameLor.Core.Bluetooth.Model
{
  public abstract class BTRequest
  {
    protected BTRequest()
    {
    }
  }
}
