namespace InstallerUX
{
    /// <summary>
    /// A message body sent by MessageSender; its public properties become the JSON fields.
    /// </summary>
    public interface IHttpMessage
    {
    }
}
