/*
 * Hooks a game method with a Harmony prefix or postfix whose handler is found by naming
 * convention. For target class C and method M, the handler class must declare a private static
 * method named C__M__Prefix or C__M__Postfix. Patch resolves the target by reflection first, then
 * the handler, then applies the patch with this patcher's own Harmony instance. A failure at each
 * step is logged, prefixed by the id, and ends the call. RebPatcher<T> fixes T as the handler
 * class.
 */
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;

namespace Rebellion.Utilities
{
    public abstract class RebPatcher
    {
        string m_prefix;
        Harmony m_harmonyInstance;
        // The lookup's flags when a caller gives none: instance and static, public and non-public.
        protected const BindingFlags AllMembers = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        
        public RebPatcher(string id)
        {
            m_prefix = id;
            m_harmonyInstance = new Harmony("RebellionPatcher - " + id);
        }

        private void LogError(string txt) => RebLogger.Current.LogError(m_prefix + " - " + txt);
        private void LogDebug(string txt) => RebLogger.Current.LogDebug(m_prefix + " - " + txt);

        /// <summary>
        /// Example: classType StartMainGame, method "Start", Postfix looks for the handler
        /// StartMainGame__Start__Postfix. Without types, an overloaded name makes GetMethod throw
        /// an ambiguous-match exception, which is caught and logged, so pass types to pick one
        /// overload.
        /// </summary>
        protected void Patch(Type handlerClass,Type classType,string methodName,HarmonyPatchType patchType,MethodType methodType = MethodType.Normal,BindingFlags binding = AllMembers,Type[] types = null)
        {
            MethodInfo methodInfo = null;
            var targetName = "[" + classType?.ToString() + "." + methodName + "]";

            try
            {
                // Getters and setters are always found by their property's name.
                if (types == null || methodType == MethodType.Getter || methodType == MethodType.Setter)
                {
                    if (methodType == MethodType.Setter)
                    {
                        // A missing property makes this a null dereference, which the catch logs.
                        // GetSetMethod and GetGetMethod with no argument return only public
                        // accessors, so a non-public accessor yields null and is reported below.
                        methodInfo = classType.GetProperty(methodName, binding).GetSetMethod();
                    }
                    else if (methodType == MethodType.Getter)
                    {
                        methodInfo = classType.GetProperty(methodName, binding).GetGetMethod();
                    }
                    else
                    {
                        methodInfo = classType.GetMethod(methodName, binding);
                    }
                }
                else
                {
                    methodInfo = classType.GetMethod(methodName, binding,null,types,null);
                }                
            }
            catch(Exception e)
            {
                LogError("ERROR: Fatal error has occurred when patching " + targetName + "\nERROR MESSAGE : " + e.Message);
                return;
            }

            
         
            if(methodInfo == null)
            {
                LogError("FAILED: Patching " + targetName + " MethodInfo has returned null!");
                return;
            }

            // Any patch type other than Postfix gets the Prefix name, but only Prefix and Postfix
            // are applied further down.
            string patchName = string.Empty;

            if(patchType == HarmonyPatchType.Postfix)
            {
                patchName = classType.Name + "__" + methodName + "__Postfix";
            }
            else
            {
                patchName = classType.Name + "__" + methodName + "__Prefix";
            }

            // The binding argument does not apply here; handlers must be static and non-public.
            var handlerMethod = handlerClass.GetMethod(patchName, BindingFlags.Static | BindingFlags.NonPublic);
            if(handlerMethod == null)
            {
                LogError("FAILED: Patching " + targetName + " Could not get my method [" + patchName + "]");
                return;
            }

            var method = new HarmonyMethod(handlerMethod);
            method.methodType = methodType;

            if(patchType == HarmonyPatchType.Postfix)
            {
                try
                {
                    // The handler goes in Harmony's postfix slot; the prefix slot stays empty.
                    m_harmonyInstance.Patch(methodInfo, null, method);
                    LogDebug("SUCCESS : PostFix patching method -> " + patchName);
                }
                catch
                {
                    LogError("FAILED : PostFix patching method -> " + patchName);
                }               

            }
            else if(patchType == HarmonyPatchType.Prefix)
            {
                try
                {
                    m_harmonyInstance.Patch(methodInfo, method);
                    LogDebug("SUCCESS : Prefix patching method -> " + patchName);
                }
                catch
                {
                    LogError("FAILED : Prefix patching method -> " + patchName);
                }
            }
            else
            {
                LogError("FAILED: Patching " + targetName + " " + patchType + " patches are not supported");
            }
        }
    }

    /// <summary>
    /// T is the handler class. The parameterless constructor uses T's name as the log prefix and as
    /// part of the Harmony id.
    /// </summary>
    public class RebPatcher<T> : RebPatcher
    {
        public RebPatcher(string id) : base(id) { }
        public RebPatcher() : base(typeof(T).Name) { }

        /// <summary>
        /// Overloads that omit binding flags search all instance and static members, public and
        /// non-public. Those that omit MethodType target a normal method.
        /// </summary>
        public void Patch<S>(string methodName,HarmonyPatchType patchType)
        {
            Patch(typeof(T), typeof(S), methodName, patchType, MethodType.Normal, AllMembers, null);
        }
        public void Patch<S>(string methodName, HarmonyPatchType patchType, BindingFlags bindingFlags)
        {
            Patch(typeof(T), typeof(S), methodName, patchType, MethodType.Normal, bindingFlags, null);
        }
        public void Patch<S>(string methodName, HarmonyPatchType patchType, BindingFlags bindingFlags ,Type[] types)
        {
            Patch(typeof(T), typeof(S), methodName, patchType, MethodType.Normal, bindingFlags, types);
        }
        public void Patch<S>(string methodName, HarmonyPatchType patchType, MethodType methodType)
        {
            Patch(typeof(T), typeof(S), methodName, patchType, methodType, AllMembers, null);
        }
        public void Patch<S>(string methodName, HarmonyPatchType patchType, MethodType methodType , Type[] types)
        {
            Patch(typeof(T), typeof(S), methodName, patchType, methodType, AllMembers, types);
        }
        public void Patch<S>(string methodName, HarmonyPatchType patchType, MethodType methodType, BindingFlags bindingFlags)
        {
            Patch(typeof(T), typeof(S), methodName, patchType, methodType, bindingFlags, null);
        }
        public void Patch<S>(string methodName, HarmonyPatchType patchType, MethodType methodType, BindingFlags bindingFlags, Type[] types)
        {
            Patch(typeof(T), typeof(S), methodName, patchType, methodType, bindingFlags, types);
        }
    }
}
