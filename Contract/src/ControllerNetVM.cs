/*
 * A plain record describing a controller network: its type, name, SSID, three subnet values, an IP
 * range bound by StartIP and EndIP, and a password.
 */
using Contract.Enums;

namespace Contract
{
    public class ControllerNetVM
    {
        public int Id { get; set; }
        public NetworkType NetType { get; set; }             
        public string DisplayName { get; set; }      
        public string SSID { get; set; }            
        public int Subnet1 { get; set; }            
        public int Subnet2 { get; set; }            
        public int Subnet3 { get; set; }            
        public int StartIP { get; set; }           
        public int EndIP { get; set; }            
        public string Password { get; set; }      
    }
}
