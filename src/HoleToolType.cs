/*
 * Hole tool kinds; the integer is written as TL_TOOL_TYPE_HOLE_ID, for example Drill is 0.
 */
namespace WT2EC
{
    enum HoleToolType
    {
        Undefined = -1,
        Drill,
        Ream,
        Tap,
        Bore,
        Countersink,
        CentreDrill,
        SpotDrill,
        BackBore
    }
}
