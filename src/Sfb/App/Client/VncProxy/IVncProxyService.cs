namespace Sfb.App.Client.VncProxy {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="VncProxy.IVncProxyService")]
    public interface IVncProxyService {
        
        // CODEGEN: Generating message contract since the wrapper name (VncProxyServiceMessage) of message AllocateVirtualMachineRequest does not match the default value (AllocateVirtualMachine)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVncProxyService/AllocateVirtualMachine", ReplyAction="http://tempuri.org/IVncProxyService/AllocateVirtualMachineResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Sfb.Shared.VncProxy.VncProxyServiceMessage), Action="http://tempuri.org/IVncProxyService/AllocateVirtualMachineVncProxyServiceMessageFa" +
            "ult", Name="VncProxyServiceMessage", Namespace="http://schemas.datacontract.org/2004/07/Sfb.Shared.VncProxy")]
        Sfb.Shared.VncProxy.VncProxyServiceMessage AllocateVirtualMachine(Sfb.Shared.VncProxy.VncProxyServiceMessage message);
        
        // CODEGEN: Generating message contract since the wrapper name (VncProxyServiceMessage) of message AllocateVirtualMachineRequest does not match the default value (AllocateVirtualMachine)
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IVncProxyService/AllocateVirtualMachine", ReplyAction="http://tempuri.org/IVncProxyService/AllocateVirtualMachineResponse")]
        System.IAsyncResult BeginAllocateVirtualMachine(Sfb.Shared.VncProxy.VncProxyServiceMessage message, System.AsyncCallback callback, object asyncState);
        
        Sfb.Shared.VncProxy.VncProxyServiceMessage EndAllocateVirtualMachine(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (VncProxyServiceMessage) of message DisconnectVirtualMachineRequest does not match the default value (DisconnectVirtualMachine)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVncProxyService/DisconnectVirtualMachine", ReplyAction="http://tempuri.org/IVncProxyService/DisconnectVirtualMachineResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Sfb.Shared.VncProxy.VncProxyServiceMessage), Action="http://tempuri.org/IVncProxyService/DisconnectVirtualMachineVncProxyServiceMessageF" +
            "ault", Name="VncProxyServiceMessage", Namespace="http://schemas.datacontract.org/2004/07/Sfb.Shared.VncProxy")]
        Sfb.Shared.VncProxy.VncProxyServiceMessage DisconnectVirtualMachine(Sfb.Shared.VncProxy.VncProxyServiceMessage message);
        
        // CODEGEN: Generating message contract since the wrapper name (VncProxyServiceMessage) of message DisconnectVirtualMachineRequest does not match the default value (DisconnectVirtualMachine)
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IVncProxyService/DisconnectVirtualMachine", ReplyAction="http://tempuri.org/IVncProxyService/DisconnectVirtualMachineResponse")]
        System.IAsyncResult BeginDisconnectVirtualMachine(Sfb.Shared.VncProxy.VncProxyServiceMessage message, System.AsyncCallback callback, object asyncState);
        
        Sfb.Shared.VncProxy.VncProxyServiceMessage EndDisconnectVirtualMachine(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (VncProxyServiceMessage) of message KeepaliveVirtualMachineRequest does not match the default value (KeepaliveVirtualMachine)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVncProxyService/KeepaliveVirtualMachine", ReplyAction="http://tempuri.org/IVncProxyService/KeepaliveVirtualMachineResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Sfb.Shared.VncProxy.VncProxyServiceMessage), Action="http://tempuri.org/IVncProxyService/KeepaliveVirtualMachineVncProxyServiceMessageFau" +
            "lt", Name="VncProxyServiceMessage", Namespace="http://schemas.datacontract.org/2004/07/Sfb.Shared.VncProxy")]
        Sfb.Shared.VncProxy.VncProxyServiceMessage KeepaliveVirtualMachine(Sfb.Shared.VncProxy.VncProxyServiceMessage message);
        
        // CODEGEN: Generating message contract since the wrapper name (VncProxyServiceMessage) of message KeepaliveVirtualMachineRequest does not match the default value (KeepaliveVirtualMachine)
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IVncProxyService/KeepaliveVirtualMachine", ReplyAction="http://tempuri.org/IVncProxyService/KeepaliveVirtualMachineResponse")]
        System.IAsyncResult BeginKeepaliveVirtualMachine(Sfb.Shared.VncProxy.VncProxyServiceMessage message, System.AsyncCallback callback, object asyncState);
        
        Sfb.Shared.VncProxy.VncProxyServiceMessage EndKeepaliveVirtualMachine(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (VncProxyServiceMessage) of message CheckVirtualMachineRequest does not match the default value (CheckVirtualMachine)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVncProxyService/CheckVirtualMachine", ReplyAction="http://tempuri.org/IVncProxyService/CheckVirtualMachineResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Sfb.Shared.VncProxy.VncProxyServiceMessage), Action="http://tempuri.org/IVncProxyService/CheckVirtualMachineVncProxyServiceMessageFaul" +
            "t", Name="VncProxyServiceMessage", Namespace="http://schemas.datacontract.org/2004/07/Sfb.Shared.VncProxy")]
        Sfb.Shared.VncProxy.VncProxyServiceMessage CheckVirtualMachine(Sfb.Shared.VncProxy.VncProxyServiceMessage message);
        
        // CODEGEN: Generating message contract since the wrapper name (VncProxyServiceMessage) of message CheckVirtualMachineRequest does not match the default value (CheckVirtualMachine)
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IVncProxyService/CheckVirtualMachine", ReplyAction="http://tempuri.org/IVncProxyService/CheckVirtualMachineResponse")]
        System.IAsyncResult BeginCheckVirtualMachine(Sfb.Shared.VncProxy.VncProxyServiceMessage message, System.AsyncCallback callback, object asyncState);
        
        Sfb.Shared.VncProxy.VncProxyServiceMessage EndCheckVirtualMachine(System.IAsyncResult result);
    }
}
