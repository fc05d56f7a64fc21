// Stand-in for Windows ETW's EventProvider: writes each event as a line to standard error.
namespace System.Diagnostics.Eventing
{
    public class EventProvider
    {
        Guid ProviderId;

        public EventProvider(Guid providerGuid) { ProviderId = providerGuid; }

        public bool WriteMessageEvent(string eventMessage, byte eventLevel, long eventKeywords)
        {
            Console.Error.WriteLine($"ETW {ProviderId} : {eventMessage}");
            return true;
        }
    }
}
