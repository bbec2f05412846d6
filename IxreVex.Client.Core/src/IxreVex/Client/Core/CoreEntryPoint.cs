/*
 * Declares an empty class that has only a parameterless constructor.
 */
namespace IxreVex.Client.Core
{
    public class CoreEntryPoint
    {
        public CoreEntryPoint()
        {
        }
    }
}
