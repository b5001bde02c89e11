/*
 * Three cutting directions, Right, Left and Neutral, with the values 0, 1 and 2.
 */
namespace WT2EC
{
    enum CuttingDirection
    {
        Right,
        Left,
        Neutral
    }
}
