/*
 * Contract for a platform service that reports the device IP address as a string and closes the
 * app.
 */
namespace Contract
{
    public interface IInfoService
    {
        string GetIPAddress();
        void CloseApp();
    }
}
