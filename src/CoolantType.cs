/*
 * Names four coolant settings, Off, Flood, Mist and Air, numbered 0 to 3.
 */
namespace WT2EC
{
    enum CoolantType
    {
        Off,
        Flood,
        Mist,
        Air
    }
}
