// Replacement for the maker's autofunction library: an autofunction as the user knows it: its name and what it adjusts.
namespace AutoFunctionLibrarySem.Interfaces.Types
{
    public class AutoFunctionInfo
    {
        public AutoFunctionInfo(string displayName, AutoFunctionType type)
        {
            DisplayName = displayName;
            Type = type;
        }

        public string DisplayName { get; }

        public AutoFunctionType Type { get; }
    }
}
