/*
 * Four tool side values, End, Side, Left and Right, numbered 0 to 3.
 */
namespace WT2EC
{
    enum ToolSide
    {
        End,
        Side,
        Left,
        Right
    }
}
