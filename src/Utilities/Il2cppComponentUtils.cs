/*
 * Adds a managed MonoBehaviour to a GameObject, registering the type with the IL2CPP class
 * injector on first use so the IL2CPP runtime can create it.
 */
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;

namespace Rebellion.Utilities
{
    public static class Il2cppComponentUtils
    {
        public static T AddIl2CppComponent<T>(this GameObject gameObject,bool nonduplicate = true) where T : MonoBehaviour
        {
            if (!ClassInjector.IsTypeRegisteredInIl2Cpp<T>())
            {
                ClassInjector.RegisterTypeInIl2Cpp<T>();
                RebLogger.Current.LogMessage("Now registering component type " + typeof(T) + " into il2cpp");
            }
            // When nonduplicate is true, which is the default, an object that already has a T gets
            // nothing added and the method returns null instead of the existing component.
            if(nonduplicate)
            {
                var attachMonoBehaviour = gameObject.GetComponent<T>();
                if(attachMonoBehaviour != null)
                {
                    return default;
                }
            }
            return gameObject.AddComponent<T>();
        }
    }
}
