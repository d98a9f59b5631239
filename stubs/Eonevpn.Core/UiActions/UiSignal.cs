/*
 * Stand-in for the core library's UI signals (Eonevpn.Core.UiActions): an event with a payload that
 * a view model hands to its view.
 */
namespace Eonevpn.Core.UiActions
{
    public class UiSignal<TEvent, TPayload>
    {
        public UiSignal(TEvent @event, TPayload payload)
        {
            Event = @event;
            Payload = payload;
        }

        public TEvent Event { get; }
        public TPayload Payload { get; }
    }

    public enum LoginEvents
    {
        LoginSucced,
        IdEmpty,
        PasswordEmpty,
        Unauthorized,
        Exception
    }

    public enum ServiceEvents
    {
    }
}
