/*
 * Exposes one StringResource instance for data binding and lets callers tell bindings to re-read
 * it, for example after the strings change. ResetResources raises PropertyChanged with the
 * property name taken from a lambda, so the compiler checks the name instead of it being typed as
 * a string.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;


namespace traffic4all
{
    public class LocalizedStrings : INotifyPropertyChanged
    {
        private StringResource stringResource;

        public StringResource StringResource
        {
            get
            {
                return stringResource;
            }
        }

        public LocalizedStrings()
        {
            this.stringResource = new StringResource();
        }

        /// <summary>
        /// Property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies bindings that the string resources have changed
        /// </summary>
        public void ResetResources()
        {
            this.OnPropertyChanged(() => StringResource);
        }

        public void OnPropertyChanged<T>(Expression<Func<T>> selector)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(GetPropertyNameFromExpression(selector)));
            }
        }

        public static string GetPropertyNameFromExpression<T>(Expression<Func<T>> property)
        {
            LambdaExpression lambda = property;
            MemberExpression memberExpression;
            // A UnaryExpression body appears when the member's value is converted to T, as when a
            // value-type property is boxed to object, and its operand is the member access; any
            // other body must be a member access or the cast throws. For () => StringResource the
            // result is "StringResource".
            if (lambda.Body is UnaryExpression)
            {
                UnaryExpression unaryExpression = (UnaryExpression)(lambda.Body);
                memberExpression = (MemberExpression)(unaryExpression.Operand);
            }
            else
            {
                memberExpression = (MemberExpression)(lambda.Body);
            }

            return memberExpression.Member.Name;
        }
    }
}
