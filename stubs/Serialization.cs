/*
 * Stand-in for the host's serialization base of the model classes; none of its members is called
 * here, so it holds none.
 */
namespace Evritra.VantageService.Utilities.SerializeUtil
{
    public class Serialization<T>
    {
    }
}
