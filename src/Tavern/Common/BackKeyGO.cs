using UnityEngine;

namespace Tavern.Common
{
    /// <summary>
    /// Hands the back key to the scene's back stack.
    /// </summary>
    public class BackKeyGO : MonoBehaviour
    {
        public BackKeySO BackStack;

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                BackStack.Back();
            }
        }
    }
}
