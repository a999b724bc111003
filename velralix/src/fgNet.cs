/*
 * Defines the result states of a network request and the callback that reports one with its page.
 */
namespace velralix
{
    public enum ENetState
    {
        NONE,
        WAITING_ANSWER,
        ERROR_NOT_CONNECTED,
        ERROR_SERVER_DOWN,
        ERROR_SERVER_ERROR,
        ERROR_NO_VALUE,
        SUCCESS
    }

    public delegate void fgNetRequestCallback(ENetState net_state, string page, object user);
}
