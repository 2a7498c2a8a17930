namespace Sfb.App.Client.VncProxy {
    
    
    /// <summary>
    /// The result of an asynchronous AllocateVirtualMachine call.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class AllocateVirtualMachineCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <summary>
        /// Initializes a new instance with the call's results, its error and state.
        /// </summary>
        public AllocateVirtualMachineCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// Gets the service's answer; throws a TargetInvocationException around the call's error, if any.
        /// </summary>
        public Sfb.Shared.VncProxy.VncProxyServiceMessage Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((Sfb.Shared.VncProxy.VncProxyServiceMessage)(this.results[0]));
            }
        }
    }
}
