// Stand-in for Il2CppInterop: the registry of managed types injected into the native runtime, the
// attribute that hides a member from it, and TryCast on the base that wrapped game objects share.
using System;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        private static readonly HashSet<Type> m_registered = new();

        public static bool IsTypeRegisteredInIl2Cpp<T>() => m_registered.Contains(typeof(T));

        public static void RegisterTypeInIl2Cpp<T>() => m_registered.Add(typeof(T));
    }
}

namespace Il2CppInterop.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public class HideFromIl2CppAttribute : Attribute
    {
    }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        /// <summary>Null when the object is not of type T.</summary>
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}
