// Replacement for the maker's metadata library: the stage's part of an image's metadata.
namespace Rendario.Common.Metadata
{
    public class StageSettings
    {
        public StagePosition StagePosition { get; set; }
    }
}
