using System;

namespace Plugin.SEM.Infrastructure
{
    /// <summary>
    /// Shows a type's properties beside its owner's rather than under it, in a property grid.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class FlatChildrenAttribute : Attribute
    {
    }
}
