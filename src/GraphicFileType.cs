/*
 * Graphic file kinds None, Dxf and Stl; HoleTool names a Dxf graphic with a .csv extension.
 */
namespace WT2EC
{
    enum GraphicFileType
    {
        None,
        Dxf,
        Stl
    }
}
