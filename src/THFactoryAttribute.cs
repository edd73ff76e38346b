/*
 * Marks a type for startup registration. The constructor looks up the given type's public static
 * AddToFactory, and THGame calls it through AddToFactory here; nothing happens when no such method
 * is found.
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
            _mInfo = t.GetMethod("AddToFactory", BindingFlags.Public | BindingFlags.Static);
        }

        internal void AddToFactory()
        {
            if( _mInfo != null )
                _mInfo.Invoke(null, null);
        }
    }
}
