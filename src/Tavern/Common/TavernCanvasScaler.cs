/*
 * Sets each canvas scale to a whole multiple of a quarter, chosen so that the screen width divided
 * by that multiple fits within 512, and caches the result statically.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Common
{
    public class TavernCanvasScaler : MonoBehaviour
    {
        public const int DesignWidth = 512;
        public const float DesignScale = 4f;
        private static float _scaleFactor;

        public static float ScaleFactor
        {
            get
            {
                if (_scaleFactor == 0)
                {
                    int scale = 1;
                    // Integer division: a width of 1080 gives 1080, 540 and then 360, so scale is
                    // 3 and the factor is 0.75; the factor is never zero once computed.
                    while (Screen.width / scale > DesignWidth)
                    {
                        scale++;
                    }
                    _scaleFactor = scale / DesignScale;
                }
                return _scaleFactor;
            }
        }

        void Awake()
        {
            var scaler = GetComponent<CanvasScaler>();
            scaler.scaleFactor = ScaleFactor;
        }
    }
}
