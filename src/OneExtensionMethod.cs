using System.Collections.Generic;
namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public static class OneExtensionMethod
    {
        /// <summary>
        /// Yield returns every integer value in the specified collection
        /// </summary>
        /// <param name="values"></param>
        public static IEnumerable<int> ExtractInt32(this IEnumerable<string> values)
        {
            // Evaluation is deferred, so a null collection throws only when enumeration begins.
            foreach (var value in values)
            {
                int convertedValue;
                // Entries that fail to parse, including null and out-of-range text, are skipped,
                // and duplicates are kept.
                if (int.TryParse(value, out convertedValue))
                    yield return convertedValue;
            }
        }
    }
}
