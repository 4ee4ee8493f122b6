// Stand-in for the Taptic haptic-feedback plugin: each feedback logs; there is no device.
using UnityEngine;

public static class TapticPlugin
{
    public static void LightFeedback()
    {
        Debug.Log("TapticPlugin: LightFeedback");
    }

    public static void MediumFeedback()
    {
        Debug.Log("TapticPlugin: MediumFeedback");
    }
}
