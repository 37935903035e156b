using System;
using System.Reflection;

namespace Common
{
    public static class ReflectionUtils
    {
        /// <summary>
        /// Calls a public instance method by name; a target without that method is left alone (null).
        /// </summary>
        public static object invokeMethod(object target, string method, object[] args = null)
        {
            if (target == null)
                return null;
            MethodInfo mi = target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance);
            return mi == null ? null : mi.Invoke(target, args);
        }

        public static object getStaticFieldValue(Type t, string field)
        {
            return t.GetField(field, BindingFlags.Public | BindingFlags.Static).GetValue(null);
        }

        public static void setStaticFieldValue(Type t, string field, object value)
        {
            t.GetField(field, BindingFlags.Public | BindingFlags.Static).SetValue(null, value);
        }
    }
}
