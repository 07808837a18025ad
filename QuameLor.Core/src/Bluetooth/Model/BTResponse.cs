/*
 * Declares an abstract Bluetooth response base that only subclasses can construct.
 */
using Newtonsoft.Json;
#nullable disable
namespace QuameLor.Core.Bluetooth.Model
{
  public abstract class BTResponse
  {
    protected BTResponse()
    {
    }
  }
}
