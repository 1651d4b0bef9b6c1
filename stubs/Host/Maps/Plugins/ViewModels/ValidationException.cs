// Stand-in for the host's plug-in SDK: thrown by a setter to reject the value that a view bound to it.
using System;

namespace Maps.Plugins.ViewModels
{
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message)
        {
        }
    }
}
