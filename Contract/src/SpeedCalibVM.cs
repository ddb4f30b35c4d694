/*
 * Fifteen integer speed calibration values, spd0Calib through spd14Calib. It has no logic.
 */
namespace Contract
{
    public class SpeedCalibVM
    {
        public int spd0Calib { get; set; }
        public int spd1Calib { get; set; }
        public int spd2Calib { get; set; }
        public int spd3Calib { get; set; }
        public int spd4Calib { get; set; }
        public int spd5Calib { get; set; }
        public int spd6Calib { get; set; }
        public int spd7Calib { get; set; }
        public int spd8Calib { get; set; }
        public int spd9Calib { get; set; }
        public int spd10Calib { get; set; }
        public int spd11Calib { get; set; }
        public int spd12Calib { get; set; }
        public int spd13Calib { get; set; }
        public int spd14Calib { get; set; }
    }
}
