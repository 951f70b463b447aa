// Stand-in for WELNEVEL.SystemEx (not served): base classes and small helpers that the GPS plug-in calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;

namespace WELNEVEL.SystemEx
{
    public abstract class Disposable : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract void Dispose(bool disposing);
    }

    public static class Singleton<T> where T : new()
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => new T());

        public static T Instance { get { return _instance.Value; } }
    }

    /// <summary>Queue that drops its oldest items beyond the limit.</summary>
    public class LimitedQueue<T> : Queue<T>
    {
        private readonly int _limit;

        public LimitedQueue(int limit)
        {
            _limit = limit;
        }

        public new void Enqueue(T item)
        {
            base.Enqueue(item);
            while (Count > _limit)
                Dequeue();
        }
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    public static class Property
    {
        /// <summary>Name of the property in <c>() => X</c>, also when a value type is boxed.</summary>
        public static string GetPropertyName(Expression<Func<object>> expression)
        {
            return GetMember(expression).Member.Name;
        }

        internal static MemberExpression GetMember(Expression<Func<object>> expression)
        {
            var body = expression.Body as UnaryExpression;
            return (MemberExpression)(body != null ? body.Operand : expression.Body);
        }

        /// <summary>Raises the handler for the property in <c>() => X</c>, sent by the object that holds X.</summary>
        public static void Raise(this PropertyChangedEventHandler handler, Expression<Func<object>> expression)
        {
            if (handler == null)
                return;
            var member = GetMember(expression);
            handler(((ConstantExpression)member.Expression).Value, new PropertyChangedEventArgs(member.Member.Name));
        }

        /// <summary>Raises the PropertyChanged event of <paramref name="sender"/> for the property in <c>() => X</c>.</summary>
        public static void Raise(this INotifyPropertyChanged sender, Expression<Func<object>> expression)
        {
            for (var type = sender.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField("PropertyChanged", BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                {
                    var handler = (PropertyChangedEventHandler)field.GetValue(sender);
                    if (handler != null)
                        handler(sender, new PropertyChangedEventArgs(GetPropertyName(expression)));
                    return;
                }
            }
        }
    }

    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(Expression<Func<object>> expression)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(Property.GetPropertyName(expression)));
        }
    }

    public class DelegateCommand : ICommand
    {
        private readonly Action _action;

        public DelegateCommand(Action action)
        {
            _action = action;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _action();
        }
    }
}
