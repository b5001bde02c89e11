/*
 * Mill tool shapes numbered from Endmill 0 up to TaperBarrel 14, with Undefined set to -1 below
 * them all.
 */
namespace WT2EC
{
    enum MillToolType
    {
        Undefined = -1,
        Endmill,
        Bullnose,
        Ballnose,
        SlotDrill,
        Taper,
        Facemill,
        TSlot,
        Lollipop,
        Threadmill,
        Form,
        Dovetail,
        Barrel,
        DoubleAngle,
        Lens,
        TaperBarrel
    }
}
