using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace APPManager
{
    /// <summary>Sets a view model's field and raises PropertyChanged for the property the expression names, when the value changed.</summary>
    public static class PropertyChangedExtensions
    {
        public static void ChangeAndNotify<T>(this PropertyChangedEventHandler handler, ref T field, T value, Expression<Func<T>> property)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            var member = (MemberExpression)property.Body;
            var target = member.Expression is ConstantExpression c ? c.Value : null;
            handler?.Invoke(target, new PropertyChangedEventArgs(member.Member.Name));
        }
    }
}
