// Stand-in for MvvmCross 5's fluent bindings (MvvmCross.Binding.*): a binding follows a property
// path on the data context, re-reads it on every change notice along the path and sets the
// target property, through a value converter when one is given.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using MvvmCross.Platform.Converters;

namespace MvvmCross.Binding
{
    public class MvxPathBinding
    {
        private readonly object root;
        private readonly string[] path;
        private readonly Action<object> setTarget;
        private readonly List<INotifyPropertyChanged> sources = new List<INotifyPropertyChanged>();

        public MvxPathBinding(object root, string path, Action<object> setTarget)
        {
            this.root = root;
            this.path = path.Split('.');
            this.setTarget = setTarget;
            Subscribe();
            setTarget?.Invoke(Value);
        }

        public object Value
        {
            get
            {
                var owner = Owner();
                return owner == null ? null : owner.GetType().GetProperty(path[path.Length - 1]).GetValue(owner);
            }
        }

        public void SetSourceValue(object value)
        {
            var owner = Owner();
            owner?.GetType().GetProperty(path[path.Length - 1]).SetValue(owner, value);
        }

        private object Owner()
        {
            var current = root;
            for (int i = 0; i < path.Length - 1 && current != null; i++)
                current = current.GetType().GetProperty(path[i]).GetValue(current);
            return current;
        }

        private void Subscribe()
        {
            foreach (var source in sources)
                source.PropertyChanged -= OnSourceChanged;
            sources.Clear();
            var current = root;
            for (int i = 0; i < path.Length && current != null; i++)
            {
                var notifying = current as INotifyPropertyChanged;
                if (notifying != null)
                {
                    notifying.PropertyChanged += OnSourceChanged;
                    sources.Add(notifying);
                }
                if (i < path.Length - 1)
                    current = current.GetType().GetProperty(path[i]).GetValue(current);
            }
        }

        private void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Array.IndexOf(path, e.PropertyName) < 0)
                return;
            Subscribe();
            setTarget?.Invoke(Value);
        }

        public static string PathOf(LambdaExpression expression)
        {
            var body = expression.Body;
            if (body is UnaryExpression)
                body = ((UnaryExpression)body).Operand;
            var names = new List<string>();
            for (var member = body as MemberExpression; member != null; member = member.Expression as MemberExpression)
                names.Insert(0, member.Member.Name);
            return string.Join(".", names);
        }
    }
}

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContextOwner
    {
        object DataContext { get; }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TOwner, TSource> CreateBindingSet<TOwner, TSource>(this TOwner owner)
            where TOwner : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescriptionSet<TOwner, TSource>(owner);
        }
    }

    public class MvxFluentBindingDescriptionSet<TOwner, TSource> where TOwner : class, IMvxBindingContextOwner
    {
        private readonly TOwner owner;
        private readonly List<Action<object>> descriptions = new List<Action<object>>();

        public MvxFluentBindingDescriptionSet(TOwner owner)
        {
            this.owner = owner;
        }

        public MvxFluentBindingDescription<TTarget, TSource> Bind<TTarget>(TTarget target)
        {
            var description = new MvxFluentBindingDescription<TTarget, TSource>(target);
            descriptions.Add(description.Apply);
            return description;
        }

        /// <summary>
        /// Each binding reads the DataContext only once, here; later DataContext changes are not
        /// followed and the bindings are never cleared, whereas MvvmCross rebinds when the context
        /// changes.
        /// </summary>
        public void Apply()
        {
            foreach (var description in descriptions)
                description(owner.DataContext);
        }
    }

    public class MvxFluentBindingDescription<TTarget, TSource>
    {
        private readonly TTarget target;
        private string targetProperty;
        private string sourcePath;
        private IMvxValueConverter converter;

        public MvxFluentBindingDescription(TTarget target)
        {
            this.target = target;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty)
        {
            this.targetProperty = MvxPathBinding.PathOf(targetProperty);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourcePath)
        {
            this.sourcePath = MvxPathBinding.PathOf(sourcePath);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(IMvxValueConverter converter)
        {
            this.converter = converter;
            return this;
        }

        internal void Apply(object dataContext)
        {
            // Without a For call targetProperty is null and GetProperty throws
            // ArgumentNullException, while MvvmCross falls back to the target's default binding
            // property.
            var property = target.GetType().GetProperty(targetProperty);
            // Values flow only from source to target; this stub never writes a target change back
            // to the source, as a MvvmCross two-way binding does.
            new MvxPathBinding(dataContext, sourcePath, value =>
                property.SetValue(target, converter == null ? value
                    : converter.Convert(value, property.PropertyType, null, System.Globalization.CultureInfo.CurrentUICulture)));
        }
    }
}
