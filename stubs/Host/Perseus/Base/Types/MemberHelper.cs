// Replacement for the maker's base library: the name of the member that an expression reads.
using System;
using System.Linq.Expressions;

namespace Perseus.Base.Types
{
    public static class MemberHelper
    {
        public static string GetMemberName<T>(Expression<Func<T>> expression)
        {
            return ((MemberExpression)expression.Body).Member.Name;
        }
    }
}
