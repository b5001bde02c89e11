/*
 * Probe tool kinds: only Probe, which is 0, with Undefined set to -1.
 */
namespace WT2EC
{
    enum ProbeToolType
    {
        Undefined = -1,
        Probe
    }
}
