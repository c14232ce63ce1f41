using System;
using UnityEngine;

namespace Rebellion.CoreManager.Managers
{
    public class GameManagerRebBase : MonoBehaviour
    {
        /// <summary>
        /// Shared base for the managers, with both constructors the native runtime and managed code
        /// need.
        /// </summary>
        public GameManagerRebBase(IntPtr pointer) : base(pointer)
        {
            
        }

        public GameManagerRebBase() : base()
        {

        }
    }
}
