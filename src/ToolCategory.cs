/*
 * Tool categories Mill, Turn, Hole and Probe, numbered 0 to 3; Undefined is -1.
 */
namespace WT2EC
{
    enum ToolCategory
    {
        Undefined = -1,
        Mill,
        Turn,
        Hole,
        Probe
    }
}
