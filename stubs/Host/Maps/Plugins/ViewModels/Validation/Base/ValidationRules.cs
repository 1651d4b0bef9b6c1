// Stand-in for the host's plug-in SDK: the validation rules of a view model, by property.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Maps.Plugins.ViewModels.Validation.Base
{
    public class ValidationRules
    {
        private readonly List<Tuple<string, Func<string>, Func<bool>>> rules = new List<Tuple<string, Func<string>, Func<bool>>>();

        public void Add(string propertyName, Func<string> message, Func<bool> isValid)
        {
            rules.Add(Tuple.Create(propertyName, message, isValid));
        }

        /// <summary>The messages of the property's rules that fail now, or of all properties' for null.</summary>
        public IEnumerable<string> Errors(string propertyName)
        {
            return rules.Where(r => (propertyName == null || r.Item1 == propertyName) && !r.Item3()).Select(r => r.Item2());
        }
    }
}
