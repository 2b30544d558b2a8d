/*
 * Classifies an interface as not event-related, an event source or an event sink.
 */
namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
    public enum EventInterfaceType : int
    {
        NotAnEventType = 0,
        EventSource = 1,
        EventSink = 2,
    }
}
