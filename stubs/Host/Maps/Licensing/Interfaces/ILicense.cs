// Stand-in for the host's licensing service: one licensed option.
namespace Maps.Licensing.Interfaces
{
    public interface ILicense
    {
        bool IsActivated { get; }
    }
}
