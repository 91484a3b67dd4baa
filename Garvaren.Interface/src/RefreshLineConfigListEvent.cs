/*
 * Class without fields or members beyond an empty constructor; only its type carries meaning.
 */
namespace Garvaren.Interface
{
    public class RefreshLineConfigListEvent
    {
        public RefreshLineConfigListEvent()
        {
        }
    }
}
