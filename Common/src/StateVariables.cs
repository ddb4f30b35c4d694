/*
 * Holds the identifier strings that StateVariableDirectory pairs with display names, with one
 * public static field for each state variable.
 */
namespace Common
{
    /// <summary>
    /// Well known UUID's we care about
    /// </summary>
    public static class StateVariables
    {
        /// <summary>
        /// These fields are neither const nor readonly, so any code can reassign them, and the
        /// directory shows the new value on its next enumeration. Every value is distinct, so
        /// looking up a name from an identifier finds exactly one entry.
        /// </summary>
        public static string ScaleSpeedKH_1 = "7EE84F994AD6426C9F4D24F552752E74";
        public static string DemandDeriv_1 = "FCBF58E4CF9B4C798E79771C647478D9";
        public static string DisconnectCountDownMS_1 = "9BB8704D06A54C08BCED2D432859559F";
        public static string DieselNotch08_1 = "1CDB2BA6AA2F42B18AC4ED233DFAB4A5";
        public static string HornLong_1 = "C24F2F52939946D596F6A10488D768CF";
        public static string HornMedium_1 = "15AF60B43F414FC8BC27B400ABB01CFA";
        public static string HornShort_1 = "37924E54150A4B24BE87F09371CD077E";
        public static string Bell_1 = "D48B0F863082497AB264BB3EDA43582B";
        public static string TimeOfDay_1 = "3A0AD7D6A80C4B9CA4AB99E0CFBAB6DF";
        public static string EnvironSwitch_1 = "B981FD9F8478476FB68FF0530E34FF0A";
        public static string EnvironSwitch_2 = "494A645D9335410191ABA671A58E5C77";
        public static string EnvironSwitch_3 = "D553C3D3D8BC44E6B2B85B9889220EE2";
        public static string EnvironSwitch_4 = "546F70E5EC684CD182F0BE2B0C8AE125";
        public static string EnvironSwitch_5 = "5ECF2868636C493998C13A365AEE6AAD";
    }
}
