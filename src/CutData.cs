/*
 * Holds one cut-data entry: feeds, depth, speed, description and its database record ID.
 */
namespace WT2EC
{
    struct CutData
    {
        public double Plunge;
        public double Feedrate;
        public double Depth;
        public string Description;
        public double Speed;
        public int RecordID;
    }
}
