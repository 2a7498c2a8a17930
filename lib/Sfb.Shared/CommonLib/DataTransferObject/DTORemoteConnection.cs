namespace CommonLib.DataTransferObject
{
    /// <summary>
    /// A remote connection to a virtual machine.
    /// </summary>
    public class DTORemoteConnection
    {
    }
}
