// Replacement for the maker's microscope abstraction layer: the new value of a device's property.
namespace Rendario.Applications.SAL.OptionalDevices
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
