/*
 * Holds a loco's scale speed, demand and IP address. Each Demand assignment records the change
 * from the previous value, offset by 1000.
 */
using System;

namespace Contract
{
    public class LocoOperatingParameters
    {
        private int _demand;
        private int _demandDeriv;
        public int ScaleSpeed { get; set; }
        public int Demand
        {
            get
            {
                return _demand;
            }
            set
            {
                // The change is measured from the old demand. Going from 40 to 55 gives 1015, and
                // an unchanged value gives 1000.
                _demandDeriv = ((1000 + value) - _demand);
                _demand = value;
            }
        }
        public int DemandDeriv
        {
            get { return _demandDeriv; }
        }
        public String IpAddress { get; set; }
    }
}
