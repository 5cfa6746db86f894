/*
 * Member-less signal class; only its type carries meaning to whoever receives it.
 */
namespace QuameLix.Events
{
    class CloseFilterProgressEvent
    {
        public CloseFilterProgressEvent()
        {
        }
    }
}
