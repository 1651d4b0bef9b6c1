using AutoFunctionLibrarySem.Interfaces.Types;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// An autofunction as the user knows it: its name and what it adjusts.
    /// </summary>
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
