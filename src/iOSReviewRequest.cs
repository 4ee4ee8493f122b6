using UnityEngine;

#if UNITY_IOS
using UnityEngine.iOS;
#endif

public class iOSReviewRequest : MonoBehaviour
{

    static public void Request()
    {
    }

}
