/*
 * Empty class with no fields, methods or behavior.
 */
namespace QuameLor.Core.eToken
{
    public class eTokenChecker
    {
    }
}
