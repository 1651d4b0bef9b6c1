using System.Collections.Generic;
using Plugin.SEM.Interfaces.Enums;

namespace Plugin.SEM.Infrastructure
{
    /// <summary>
    /// A value as text with how the autofunction that found it ended, and that ending's short mark.
    /// </summary>
    public class ValueResultPair
    {
        public ValueResultPair(string value, KeyValuePair<AutofunctionResult, string> result)
        {
            Value = value;
            Result = result;
        }

        public string Value { get; }

        public KeyValuePair<AutofunctionResult, string> Result { get; }
    }
}
