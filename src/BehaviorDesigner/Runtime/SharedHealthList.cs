/*
 * Wraps a list of IHealth objects as a Behavior Designer shared variable, and lets a plain list
 * convert to it implicitly.
 */
using System;
using System.Collections.Generic;

namespace BehaviorDesigner.Runtime
{
    [Serializable]
    public class SharedHealthList : SharedVariable<List<IHealth>>
    {
        public SharedHealthList() : base() { }

        /// <summary>
        /// Stores the given list reference itself without copying, so a null list yields a wrapper
        /// whose value is null.
        /// </summary>
        public static implicit operator SharedHealthList(List<IHealth> value) { SharedHealthList shared = new SharedHealthList(); shared.mValue = value; return shared; }
    }
}
