using Il2CppInterop.Runtime;
using Rebellion.CoreManager.ExpeditionLevelBehavior;
using Rebellion.Utilities;
using SNetwork;
using System;
using UnityEngine;

namespace Rebellion.CoreManager.Managers
{
    public class ExpeditionLevelBehaviorManager : MonoBehaviour
    {

        /// <summary>
        /// Required so the native runtime can wrap an existing object of this type.
        /// </summary>
        public ExpeditionLevelBehaviorManager(IntPtr pointer) : base(pointer)
        {

        }

        public ExpeditionLevelBehaviorManager() : base()
        {

        }

        ELB_Base m_currentExpeditionBehavior;

    }
}
