using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tavern.Common
{
    /// <summary>
    /// Handlers of the back key, newest on top. Each handler pops itself when it closes its page.
    /// </summary>
    [CreateAssetMenu]
    public class BackKeySO : ScriptableObject
    {
        private Stack<Action> stack = new Stack<Action>();

        public int Count
        {
            get { return stack.Count; }
        }

        public void Push(Action handler)
        {
            stack.Push(handler);
        }

        public void Pop()
        {
            if (stack.Count > 0)
            {
                stack.Pop();
            }
        }

        public void Clear()
        {
            stack.Clear();
        }

        /// <summary>
        /// Runs the top handler without popping it.
        /// </summary>
        public void Back()
        {
            if (stack.Count > 0)
            {
                stack.Peek()();
            }
        }
    }
}
