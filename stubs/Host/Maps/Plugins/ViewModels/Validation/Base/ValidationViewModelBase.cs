// Stand-in for the host's plug-in SDK: a view model whose rules the view shows as errors of its properties.
using System.ComponentModel;

namespace Maps.Plugins.ViewModels.Validation.Base
{
    public abstract class ValidationViewModelBase : ViewModelBase, IDataErrorInfo
    {
        protected ValidationRules Rules { get; } = new ValidationRules();

        public string this[string columnName] => string.Join("\n", Rules.Errors(columnName));

        public string Error => string.Join("\n", Rules.Errors(null));
    }
}
