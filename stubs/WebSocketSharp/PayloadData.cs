// Stand-in for websocket-sharp's PayloadData of a close frame (internal in the served package), as the chatbot SDK's
// WebSocket event arguments name it.
namespace Zallevel.Unity.WebSockets
{
    public class PayloadData
    {
        public ushort Code { get; set; }
        public string Reason { get; set; }
    }
}
