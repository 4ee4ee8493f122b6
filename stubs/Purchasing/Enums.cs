// Stand-in for the engine's in-app purchasing (UnityEngine.Purchasing): the enums the game names.
namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        NonConsumable
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined,
        DuplicateTransaction
    }

    // No member: the stand-in's initialisation never fails.
    public enum InitializationFailureReason
    {
    }
}
