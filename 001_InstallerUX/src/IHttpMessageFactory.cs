/*
 * Supplies an optional HTTP message with its extra headers and target URL.
 */
namespace InstallerUX
{
    public interface IHttpMessageFactory
    {
        bool HasMessage();
        IHttpMessage GetMessage();
        string[] GetAdditionalHeaders();
        string GetURL();
    }
}
