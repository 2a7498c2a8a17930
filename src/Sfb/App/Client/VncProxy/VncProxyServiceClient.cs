namespace Sfb.App.Client.VncProxy {
    using System;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using System.ServiceModel;
    using Sfb.Shared.VncProxy;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class VncProxyServiceClient : System.ServiceModel.ClientBase<IVncProxyService>, IVncProxyService {

        private System.ServiceModel.ClientBase<IVncProxyService>.BeginOperationDelegate onBeginAllocateVirtualMachineDelegate;

        private System.ServiceModel.ClientBase<IVncProxyService>.EndOperationDelegate onEndAllocateVirtualMachineDelegate;

        private System.Threading.SendOrPostCallback onAllocateVirtualMachineCompletedDelegate;

        private System.ServiceModel.ClientBase<IVncProxyService>.BeginOperationDelegate onBeginDisconnectVirtualMachineDelegate;

        private System.ServiceModel.ClientBase<IVncProxyService>.EndOperationDelegate onEndDisconnectVirtualMachineDelegate;

        private System.Threading.SendOrPostCallback onDisconnectVirtualMachineCompletedDelegate;

        private System.ServiceModel.ClientBase<IVncProxyService>.BeginOperationDelegate onBeginKeepaliveVirtualMachineDelegate;

        private System.ServiceModel.ClientBase<IVncProxyService>.EndOperationDelegate onEndKeepaliveVirtualMachineDelegate;

        private System.Threading.SendOrPostCallback onKeepaliveVirtualMachineCompletedDelegate;

        private System.ServiceModel.ClientBase<IVncProxyService>.BeginOperationDelegate onBeginCheckVirtualMachineDelegate;

        private System.ServiceModel.ClientBase<IVncProxyService>.EndOperationDelegate onEndCheckVirtualMachineDelegate;

        private System.Threading.SendOrPostCallback onCheckVirtualMachineCompletedDelegate;

        public VncProxyServiceClient() {
        }

        public VncProxyServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        public VncProxyServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public VncProxyServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public VncProxyServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public event System.EventHandler<AllocateVirtualMachineCompletedEventArgs> AllocateVirtualMachineCompleted;

        public event System.EventHandler<DisconnectVirtualMachineCompletedEventArgs> DisconnectVirtualMachineCompleted;

        public event System.EventHandler<KeepaliveVirtualMachineCompletedEventArgs> KeepaliveVirtualMachineCompleted;

        public event System.EventHandler<CheckVirtualMachineCompletedEventArgs> CheckVirtualMachineCompleted;

        public Sfb.Shared.VncProxy.VncProxyServiceMessage AllocateVirtualMachine(Sfb.Shared.VncProxy.VncProxyServiceMessage message) {
            return base.Channel.AllocateVirtualMachine(message);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginAllocateVirtualMachine(Sfb.Shared.VncProxy.VncProxyServiceMessage message, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAllocateVirtualMachine(message, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Sfb.Shared.VncProxy.VncProxyServiceMessage EndAllocateVirtualMachine(System.IAsyncResult result) {
            return base.Channel.EndAllocateVirtualMachine(result);
        }

        private System.IAsyncResult OnBeginAllocateVirtualMachine(object[] inValues, System.AsyncCallback callback, object asyncState) {
            Sfb.Shared.VncProxy.VncProxyServiceMessage message = ((Sfb.Shared.VncProxy.VncProxyServiceMessage)(inValues[0]));
            return this.BeginAllocateVirtualMachine(message, callback, asyncState);
        }

        private object[] OnEndAllocateVirtualMachine(System.IAsyncResult result) {
            Sfb.Shared.VncProxy.VncProxyServiceMessage retVal = this.EndAllocateVirtualMachine(result);
            return new object[] {
                    retVal};
        }

        private void OnAllocateVirtualMachineCompleted(object state) {
            if ((this.AllocateVirtualMachineCompleted != null)) {
                System.ServiceModel.ClientBase<IVncProxyService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IVncProxyService>.InvokeAsyncCompletedEventArgs)(state));
                this.AllocateVirtualMachineCompleted(this, new AllocateVirtualMachineCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void AllocateVirtualMachineAsync(Sfb.Shared.VncProxy.VncProxyServiceMessage message) {
            this.AllocateVirtualMachineAsync(message, null);
        }

        public void AllocateVirtualMachineAsync(Sfb.Shared.VncProxy.VncProxyServiceMessage message, object userState) {
            if ((this.onBeginAllocateVirtualMachineDelegate == null)) {
                this.onBeginAllocateVirtualMachineDelegate = new System.ServiceModel.ClientBase<IVncProxyService>.BeginOperationDelegate(this.OnBeginAllocateVirtualMachine);
            }
            if ((this.onEndAllocateVirtualMachineDelegate == null)) {
                this.onEndAllocateVirtualMachineDelegate = new System.ServiceModel.ClientBase<IVncProxyService>.EndOperationDelegate(this.OnEndAllocateVirtualMachine);
            }
            if ((this.onAllocateVirtualMachineCompletedDelegate == null)) {
                this.onAllocateVirtualMachineCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAllocateVirtualMachineCompleted);
            }
            base.InvokeAsync(this.onBeginAllocateVirtualMachineDelegate, new object[] {
                        message}, this.onEndAllocateVirtualMachineDelegate, this.onAllocateVirtualMachineCompletedDelegate, userState);
        }

        public Sfb.Shared.VncProxy.VncProxyServiceMessage DisconnectVirtualMachine(Sfb.Shared.VncProxy.VncProxyServiceMessage message) {
            return base.Channel.DisconnectVirtualMachine(message);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginDisconnectVirtualMachine(Sfb.Shared.VncProxy.VncProxyServiceMessage message, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDisconnectVirtualMachine(message, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Sfb.Shared.VncProxy.VncProxyServiceMessage EndDisconnectVirtualMachine(System.IAsyncResult result) {
            return base.Channel.EndDisconnectVirtualMachine(result);
        }

        private System.IAsyncResult OnBeginDisconnectVirtualMachine(object[] inValues, System.AsyncCallback callback, object asyncState) {
            Sfb.Shared.VncProxy.VncProxyServiceMessage message = ((Sfb.Shared.VncProxy.VncProxyServiceMessage)(inValues[0]));
            return this.BeginDisconnectVirtualMachine(message, callback, asyncState);
        }

        private object[] OnEndDisconnectVirtualMachine(System.IAsyncResult result) {
            Sfb.Shared.VncProxy.VncProxyServiceMessage retVal = this.EndDisconnectVirtualMachine(result);
            return new object[] {
                    retVal};
        }

        private void OnDisconnectVirtualMachineCompleted(object state) {
            if ((this.DisconnectVirtualMachineCompleted != null)) {
                System.ServiceModel.ClientBase<IVncProxyService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IVncProxyService>.InvokeAsyncCompletedEventArgs)(state));
                this.DisconnectVirtualMachineCompleted(this, new DisconnectVirtualMachineCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void DisconnectVirtualMachineAsync(Sfb.Shared.VncProxy.VncProxyServiceMessage message) {
            this.DisconnectVirtualMachineAsync(message, null);
        }

        public void DisconnectVirtualMachineAsync(Sfb.Shared.VncProxy.VncProxyServiceMessage message, object userState) {
            if ((this.onBeginDisconnectVirtualMachineDelegate == null)) {
                this.onBeginDisconnectVirtualMachineDelegate = new System.ServiceModel.ClientBase<IVncProxyService>.BeginOperationDelegate(this.OnBeginDisconnectVirtualMachine);
            }
            if ((this.onEndDisconnectVirtualMachineDelegate == null)) {
                this.onEndDisconnectVirtualMachineDelegate = new System.ServiceModel.ClientBase<IVncProxyService>.EndOperationDelegate(this.OnEndDisconnectVirtualMachine);
            }
            if ((this.onDisconnectVirtualMachineCompletedDelegate == null)) {
                this.onDisconnectVirtualMachineCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDisconnectVirtualMachineCompleted);
            }
            base.InvokeAsync(this.onBeginDisconnectVirtualMachineDelegate, new object[] {
                        message}, this.onEndDisconnectVirtualMachineDelegate, this.onDisconnectVirtualMachineCompletedDelegate, userState);
        }

        public Sfb.Shared.VncProxy.VncProxyServiceMessage KeepaliveVirtualMachine(Sfb.Shared.VncProxy.VncProxyServiceMessage message) {
            return base.Channel.KeepaliveVirtualMachine(message);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginKeepaliveVirtualMachine(Sfb.Shared.VncProxy.VncProxyServiceMessage message, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginKeepaliveVirtualMachine(message, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Sfb.Shared.VncProxy.VncProxyServiceMessage EndKeepaliveVirtualMachine(System.IAsyncResult result) {
            return base.Channel.EndKeepaliveVirtualMachine(result);
        }

        private System.IAsyncResult OnBeginKeepaliveVirtualMachine(object[] inValues, System.AsyncCallback callback, object asyncState) {
            Sfb.Shared.VncProxy.VncProxyServiceMessage message = ((Sfb.Shared.VncProxy.VncProxyServiceMessage)(inValues[0]));
            return this.BeginKeepaliveVirtualMachine(message, callback, asyncState);
        }

        private object[] OnEndKeepaliveVirtualMachine(System.IAsyncResult result) {
            Sfb.Shared.VncProxy.VncProxyServiceMessage retVal = this.EndKeepaliveVirtualMachine(result);
            return new object[] {
                    retVal};
        }

        private void OnKeepaliveVirtualMachineCompleted(object state) {
            if ((this.KeepaliveVirtualMachineCompleted != null)) {
                System.ServiceModel.ClientBase<IVncProxyService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IVncProxyService>.InvokeAsyncCompletedEventArgs)(state));
                this.KeepaliveVirtualMachineCompleted(this, new KeepaliveVirtualMachineCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void KeepaliveVirtualMachineAsync(Sfb.Shared.VncProxy.VncProxyServiceMessage message) {
            this.KeepaliveVirtualMachineAsync(message, null);
        }

        public void KeepaliveVirtualMachineAsync(Sfb.Shared.VncProxy.VncProxyServiceMessage message, object userState) {
            if ((this.onBeginKeepaliveVirtualMachineDelegate == null)) {
                this.onBeginKeepaliveVirtualMachineDelegate = new System.ServiceModel.ClientBase<IVncProxyService>.BeginOperationDelegate(this.OnBeginKeepaliveVirtualMachine);
            }
            if ((this.onEndKeepaliveVirtualMachineDelegate == null)) {
                this.onEndKeepaliveVirtualMachineDelegate = new System.ServiceModel.ClientBase<IVncProxyService>.EndOperationDelegate(this.OnEndKeepaliveVirtualMachine);
            }
            if ((this.onKeepaliveVirtualMachineCompletedDelegate == null)) {
                this.onKeepaliveVirtualMachineCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnKeepaliveVirtualMachineCompleted);
            }
            base.InvokeAsync(this.onBeginKeepaliveVirtualMachineDelegate, new object[] {
                        message}, this.onEndKeepaliveVirtualMachineDelegate, this.onKeepaliveVirtualMachineCompletedDelegate, userState);
        }

        public Sfb.Shared.VncProxy.VncProxyServiceMessage CheckVirtualMachine(Sfb.Shared.VncProxy.VncProxyServiceMessage message) {
            return base.Channel.CheckVirtualMachine(message);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginCheckVirtualMachine(Sfb.Shared.VncProxy.VncProxyServiceMessage message, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCheckVirtualMachine(message, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Sfb.Shared.VncProxy.VncProxyServiceMessage EndCheckVirtualMachine(System.IAsyncResult result) {
            return base.Channel.EndCheckVirtualMachine(result);
        }

        private System.IAsyncResult OnBeginCheckVirtualMachine(object[] inValues, System.AsyncCallback callback, object asyncState) {
            Sfb.Shared.VncProxy.VncProxyServiceMessage message = ((Sfb.Shared.VncProxy.VncProxyServiceMessage)(inValues[0]));
            return this.BeginCheckVirtualMachine(message, callback, asyncState);
        }

        private object[] OnEndCheckVirtualMachine(System.IAsyncResult result) {
            Sfb.Shared.VncProxy.VncProxyServiceMessage retVal = this.EndCheckVirtualMachine(result);
            return new object[] {
                    retVal};
        }

        private void OnCheckVirtualMachineCompleted(object state) {
            if ((this.CheckVirtualMachineCompleted != null)) {
                System.ServiceModel.ClientBase<IVncProxyService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IVncProxyService>.InvokeAsyncCompletedEventArgs)(state));
                this.CheckVirtualMachineCompleted(this, new CheckVirtualMachineCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void CheckVirtualMachineAsync(Sfb.Shared.VncProxy.VncProxyServiceMessage message) {
            this.CheckVirtualMachineAsync(message, null);
        }

        public void CheckVirtualMachineAsync(Sfb.Shared.VncProxy.VncProxyServiceMessage message, object userState) {
            if ((this.onBeginCheckVirtualMachineDelegate == null)) {
                this.onBeginCheckVirtualMachineDelegate = new System.ServiceModel.ClientBase<IVncProxyService>.BeginOperationDelegate(this.OnBeginCheckVirtualMachine);
            }
            if ((this.onEndCheckVirtualMachineDelegate == null)) {
                this.onEndCheckVirtualMachineDelegate = new System.ServiceModel.ClientBase<IVncProxyService>.EndOperationDelegate(this.OnEndCheckVirtualMachine);
            }
            if ((this.onCheckVirtualMachineCompletedDelegate == null)) {
                this.onCheckVirtualMachineCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCheckVirtualMachineCompleted);
            }
            base.InvokeAsync(this.onBeginCheckVirtualMachineDelegate, new object[] {
                        message}, this.onEndCheckVirtualMachineDelegate, this.onCheckVirtualMachineCompletedDelegate, userState);
        }
    }
}
