/*
 * Carries a command buffer plus the response command id and timeout that SetResponseInfo records.
 */
namespace Brarimex.Communications
{
	public interface IMessage
	{
		uint MessageId { get; }
		byte[] CommandBuffer { get; }
		uint ResponseCommandId { get; }
		int ResponseTimeout { get; }
		void SetResponseInfo(uint commandId, int timeout);
	}
}
