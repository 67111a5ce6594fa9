/*
 * Holds the session fields an analytics server reply carries.
 */
namespace FrameS.Analytics
{
	public class SessionDescriptor : BaseResponse
	{
		public int client_id;
		public int key_id;
		public string session_id;
		public string app_type;
		public string timestamp;
	}
}
