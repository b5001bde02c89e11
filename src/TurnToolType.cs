/*
 * Turning tool kinds numbered from Turn 0 to ExternalThread 7; Undefined is -1.
 */
namespace WT2EC
{
    enum TurnToolType
    {
        Undefined = -1,
        Turn,
        Bore,
        InternalGroove,
        ExternalGroove,
        InternalParting,
        ExternalParting,
        InternalThread,
        ExternalThread
    }
}
