/*
 * Extension methods that forward to the reflection members of Type and Assembly of the same name,
 * so callers can write these queries as method calls. EmptyTypes is a shared zero-length array.
 */
using System;
using System.Reflection;

namespace ComponentArt.Win.DataVisualization.Utils
{    
    public static class TypeExt
    {
        public static Type[] EmptyTypes = new Type[0];

        /// <summary>
        /// Inside these bodies the call binds to Type's own instance member, because instance
        /// members take precedence over extensions, so there is no recursion.
        /// </summary>
        public static Type BaseType(this Type type)
        {
            return type.BaseType;
        }

        public static bool IsValueType(this Type type)
        {
            return type.IsValueType;
        }

        public static bool IsPublic(this Type type)
        {
            return type.IsPublic;
        }

        /// <summary>
        /// True for classes and delegates, false for interfaces and value types;
        /// SetValueWithConversion relies on this to decide when it accepts null.
        /// </summary>
        public static bool IsClass(this Type type)
        {
            return type.IsClass;
        }

        public static bool IsInterface(this Type type)
        {
            return type.IsInterface;
        }

        public static Assembly Assembly(this Type type)
        {
            return type.Assembly;
        }

        public static Type[] GetTypes(this Assembly assembly)
        {
            return assembly.GetTypes();
        }

        public static PropertyInfo GetProperty(this Type type, string propertyName)
        {
            return type.GetProperty(propertyName);
        }

        public static PropertyInfo GetProperty(this Type type, string propertyName, BindingFlags flags)
        {
            return type.GetProperty(propertyName, flags);
        }
    }
}
