// Replacement for the maker's base library: event data of one value.
namespace Rendario.Applications.Perseus.Base.Types
{
    public class EventArgs<T> : System.EventArgs
    {
        public EventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }
}
