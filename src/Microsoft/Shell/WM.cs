namespace Microsoft.Shell
{
    /// <summary>
    /// The ids of the window messages a <see cref="NativeMethods.MessageHandler"/> receives.
    /// </summary>
    internal enum WM
    {
    }
}
