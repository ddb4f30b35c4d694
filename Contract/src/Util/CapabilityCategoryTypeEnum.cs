namespace Contract.Util
{
    /// <summary>
    /// Layout capability categories; each value equals its CapabilityCategoryId in
    /// DeviceTypesVM.StandardCapabilityCategories.
    /// </summary>
    public enum CapabilityCategoryTypeEnum
    {
        Switch = 1,
        Power = 2,
        Light = 3
    }
}
