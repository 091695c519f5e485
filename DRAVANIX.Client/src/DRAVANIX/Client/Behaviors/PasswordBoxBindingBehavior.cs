/*
 * Pushes a PasswordBox's SecurePassword into a bound view-model property whenever the password
 * changes. OnAttached hooks PasswordChanged, and the handler reads the binding on Password and
 * uses reflection to write the SecureString straight onto the binding's source object.
 */
using System.Reflection;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;

namespace DRAVANIX.Client.Behaviors
{
    /// <summary>
    /// This binds a PasswordBox to an object property containing a System.Security.SecureString.
    /// </summary>
    public class PasswordBoxBindingBehavior : Behavior<PasswordBox>
    {
        /// <summary>
        /// Only the binding on this property matters: the handler takes the source object and the
        /// property name from it, so an unbound Password means nothing is written.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            "Password",
            typeof(SecureString),
            typeof(PasswordBoxBindingBehavior),
            new PropertyMetadata(null)
        );

        protected override void OnAttached()
        {
            base.AssociatedObject.PasswordChanged += OnPasswordBoxValueChanged;
        }

        public SecureString Password
        {
            get
            {
                return (SecureString)GetValue(PasswordProperty);
            }
            set
            {
                SetValue(PasswordProperty, value);
            }
        }

        private void OnPasswordBoxValueChanged(object sender, RoutedEventArgs e)
        {
            BindingExpression bindingExpression = BindingOperations.GetBindingExpression(this, PasswordProperty); // WPF way of getting a dependency property by name
            if (bindingExpression != null)
            {
                // The path string is looked up as a single property name, so a dotted path finds
                // no property and the write is skipped.
                PropertyInfo propertyInfo = bindingExpression.DataItem.GetType().GetProperty(bindingExpression.ParentBinding.Path.Path); // reflection legacy art for getting the object type, property name
                if (propertyInfo != null)
                    propertyInfo.SetValue(bindingExpression.DataItem, base.AssociatedObject.SecurePassword, null);
            }
        }
    }
}
