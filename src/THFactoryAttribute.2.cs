/*
 * Finds a public static parameterless AddToFactory method on the given type when the attribute is
 * built, and invokes it on request.
 */
using System;
using System.Reflection;

namespace WelveRex
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class THFactoryAttribute : Attribute
    {
        private MethodInfo _mInfo;


        public THFactoryAttribute(Type t)
        {
            _mInfo = t.GetMethod("AddToFactory", BindingFlags.Static | BindingFlags.Public);
        }

        internal void AddToFactory()
        {
            if (_mInfo != null)
            {
                // The target is null because the method is static; nothing happens if no such
                // method was found.
                _mInfo.Invoke(null, null);
            }
        }
    }
}
