/*
 * Contract for starting a login with a username and password.
 */
namespace FrameS
{
    public interface LoginInterface
    {
        void StartLoginSequence(string username, string password);
    }
}
