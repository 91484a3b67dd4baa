namespace Garvaren.Management
{
    /// <summary>
    /// The OEM customer the plug-in is branded for, as the host passes it to Initialize.
    /// </summary>
    public enum Oem
    {
        OEM_DORRIDEX = 0,
        OEM_HP = 1,
        OEM_CUSTOM = 2
    }
}
