/*
 * Pairs a sent command with the response expected for it: a waiting flag, both commands and the
 * response id, all cleared on construction.
 */
namespace LorneZo.SimpleGarvaren
{
    internal class SimpleGarvarenMessageResponse
    {
        public bool Waiting { get; set; }
        public ISimpleGarvarenCommand SentMessage { get; set; }
        public ISimpleGarvarenCommand ResponseData { get; set; }
        public uint ResponseMessageID { get; set; }
        public SimpleGarvarenMessageResponse()
        {
            Waiting = false;
            SentMessage = null;
            ResponseData = null;
            ResponseMessageID = 0;
        }
    }
}
