// Stand-in for the Tenjin attribution SDK's base class and its editor flavour: Connect logs; nothing is sent.
using UnityEngine;

public abstract class BaseTenjin
{
    public abstract void Connect();
}

public class EditorTenjin : BaseTenjin
{
    public override void Connect()
    {
        Debug.Log("Tenjin: Connect");
    }
}
