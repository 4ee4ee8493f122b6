// Stand-in for the Facebook SDK (Facebook.Unity): Init marks it initialised at once; no service.
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool shown);

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(
            string appId,
            string text1,
            bool flag1,
            bool flag2,
            bool flag3,
            bool flag4,
            bool flag5,
            string text2,
            string locale,
            HideUnityDelegate onHideUnity,
            InitDelegate onInitComplete)
        {
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        public static void ActivateApp()
        {
            // This stub only logs here, whereas the Facebook SDK records an app-activation event.
            Debug.Log("FB: ActivateApp");
        }
    }
}
