/*
 * Member-less signal class whose type alone identifies the message it sends.
 */
namespace QuameLix.Events
{
    class CancelDownloadProgressEvent
    {
        public CancelDownloadProgressEvent()
        {
        }
    }
}
