/*
 * Orientation values that read as angles: Axial 0, Radial 90, BackAxial 180, BackRadial -90, and
 * DefinedAngle -1.
 */
namespace WT2EC
{
    enum OrientationType
    {
        DefinedAngle = -1,
        Axial,
        Radial = 90,
        BackAxial = 180,
        BackRadial = -90
    }
}
