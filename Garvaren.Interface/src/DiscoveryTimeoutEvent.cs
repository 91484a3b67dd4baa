/*
 * Empty class with no fields, so an instance carries nothing but its type.
 */
namespace Garvaren.Interface
{
    public class DiscoveryTimeoutEvent
    {
        public DiscoveryTimeoutEvent()
        {
        }
    }
}
