using System;
using System.Linq.Expressions;
using System.Reflection;

namespace CALBETOR.Utilities.Language
{
    public static class TypeHelper
    {
        /// <summary>
        /// Finds the property info for a property located in the type of the given object:
        /// PropertyInfo info = TypeHelper.GetPropertyInfo(obj, o => o.Description);
        /// </summary>
        public static PropertyInfo GetPropertyInfo<T, TProperty>(T obj, Expression<Func<T, TProperty>> propertyLambda)
        {
            if (propertyLambda == null)
            {
                throw new ArgumentNullException("propertyLambda");
            }
            
            // The obj argument is never read; it only lets the compiler infer T so callers need
            // not spell out the type arguments.
            return GetPropertyInfo(typeof(T), propertyLambda.Body as MemberExpression);
        }


        /// <summary>
        /// Finds the property info for the property located in the given type.
        /// Use GetPropertyInfo<Person, string>(p => p.Description) to get the property info.
        /// </summary>
        public static PropertyInfo GetPropertyInfo<T, TProperty>(Expression<Func<T, TProperty>> propertyLambda)
        {
            if (propertyLambda == null)
            {
                throw new ArgumentNullException("propertyLambda");
            }

            return GetPropertyInfo(typeof(T), propertyLambda.Body as MemberExpression);
        }


        /// <summary>
        /// A null member means the lambda body was not a member access (a method call, for
        /// example); a MemberExpression whose member is not a PropertyInfo is a field.
        /// </summary>
        private static PropertyInfo GetPropertyInfo(Type type, MemberExpression member)
        {
            if (member == null)
            {
                throw new ArgumentException("Expression refers to a method, not a property.");
            }

            var propInfo = member.Member as PropertyInfo;
            if (propInfo == null)
            {
                throw new ArgumentException("Expression refers to a field, not a property.");
            }

            // The lambda's property must belong to T itself or a base class of it; a property
            // reached through a nested member chain comes from another type and is rejected.
            if (type != propInfo.ReflectedType && !type.IsSubclassOf(propInfo.ReflectedType))
            {
                throw new ArgumentException(
                    string.Format("Expression refers to a property that is not from type {0}.", type));
            }

            return propInfo;
        }

    }
}
