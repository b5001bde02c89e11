/*
 * Holds a material description plus six designation strings: BS, DIN, AFNOR, UNI, SS and JIS.
 */
namespace WT2EC
{
    struct Material
    {
        public string Description;
        public string BS;
        public string DIN;
        public string AFNOR;
        public string UNI;
        public string SS;
        public string JIS;
    }
}
