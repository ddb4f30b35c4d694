/*
 * Plain public fields holding one heartbeat's speeds, control terms, current, lights and address.
 * It has no logic and no table attribute.
 */
using SQLite;

namespace Contract
{
    public class HeartbeatVM
    {
        public int scaleSpeed;
        public int filteredTarget;
        public int demandSpeed;
        public int tSpd;
        public int mSpd;
        public int pR;
        public int pT;
        public int dT;
        public int iT;
        public int duty;
        public int current;
        public int cLim;
        public int fwd;
        public int fLghts;
        public int rLghts;
        public int restartCount;
        public string ipAddress;
        public int power;
        public int rsSvm;
        public int dccvVal;
        public int dnDcCmd;
    }
}
