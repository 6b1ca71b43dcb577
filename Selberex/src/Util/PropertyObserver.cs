using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Selberex.Util
{
    /// <summary>
    /// Calls a handler with the source whenever one of its named properties changes. The
    /// property is given as an expression, e.g. <c>n => n.Files</c>.
    /// </summary>
    public class PropertyObserver<T> where T : INotifyPropertyChanged
    {
        private readonly T _source;
        private readonly Dictionary<string, Action<T>> _handlers = new Dictionary<string, Action<T>>();

        public PropertyObserver(T source)
        {
            _source = source;
            _source.PropertyChanged += OnPropertyChanged;
        }

        public void RegisterHandler(Expression<Func<T, object>> expression, Action<T> handler)
        {
            _handlers[PropertyName(expression)] = handler;
        }

        public void UnregisterHandler(Expression<Func<T, object>> expression)
        {
            _handlers.Remove(PropertyName(expression));
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Action<T> handler;
            if (e.PropertyName != null && _handlers.TryGetValue(e.PropertyName, out handler))
            {
                handler(_source);
            }
        }

        private static string PropertyName(Expression<Func<T, object>> expression)
        {
            var body = expression.Body;
            // A value-type property is boxed to object, which wraps the member in a Convert node.
            var unary = body as UnaryExpression;
            if (unary != null)
            {
                body = unary.Operand;
            }
            return ((MemberExpression) body).Member.Name;
        }
    }
}
