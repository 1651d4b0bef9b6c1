// Replacement for the maker's autofunction library: the part of the frame that an autofunction images.
namespace AutoFunctionLibrarySem.Interfaces.Structures
{
    public interface IReducedAreaSettings
    {
        bool IsUsed { get; set; }

        IReducedAreaLocation Location { get; set; }
    }
}
