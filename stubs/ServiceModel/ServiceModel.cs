// Stand-in for the members of System.ServiceModel (WCF) that SutBrick uses. Mono can't make WCF's
// named-pipe channels, so a channel made here sends each call of the contract over a local named
// pipe named after the address's path ("SutService"), and the service answers on that pipe (the
// stand-in service in stubs/SutService does). A call that finds no service throws
// CommunicationException; one that the service fails throws FaultException.
using System.IO;
using System.IO.Pipes;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace System.ServiceModel
{
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class ServiceContractAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OperationContractAttribute : Attribute
    {
    }

    public enum NetNamedPipeSecurityMode
    {
        Transport
    }

    /// <summary>
    /// A local pipe reaches only this machine, so the security mode asks for nothing more here.
    /// </summary>
    public class NetNamedPipeBinding
    {
        public NetNamedPipeBinding(NetNamedPipeSecurityMode securityMode)
        {
        }
    }

    public class EndpointAddress
    {
        public EndpointAddress(string uri)
        {
            Uri = new Uri(uri);
        }

        public Uri Uri { get; private set; }
    }

    public interface IClientChannel
    {
        void Close();
        void Abort();
    }

    // Serializable, as the proxy hands exceptions back to the caller by serializing them.
    [Serializable]
    public class CommunicationException : Exception
    {
        public CommunicationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected CommunicationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    public class FaultException : CommunicationException
    {
        public FaultException(string reason) : base(reason, null)
        {
        }

        protected FaultException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    public class ChannelFactory<TChannel>
    {
        /// <summary>
        /// Like WCF, makes the channel without reaching the service: the first call does that.
        /// </summary>
        public static TChannel CreateChannel(NetNamedPipeBinding binding, EndpointAddress endpointAddress)
        {
            return (TChannel)new PipeChannel(typeof(TChannel), endpointAddress).GetTransparentProxy();
        }
    }

    /// <summary>
    /// Each call connects to the pipe and sends the method's name and its arguments; back come an
    /// error text (null when the call went through), the return value, and the arguments with the
    /// out values set.
    /// </summary>
    class PipeChannel : RealProxy, IRemotingTypeInfo
    {
        const int ConnectTimeoutMilliseconds = 1000;
        readonly EndpointAddress address;

        public PipeChannel(Type contract, EndpointAddress address) : base(contract)
        {
            this.address = address;
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsAssignableFrom(GetProxiedType()) || fromType == typeof(IClientChannel);
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;

            // Every call has a connection of its own, so Close and Abort leave nothing open.
            if (call.MethodBase.DeclaringType == typeof(IClientChannel))
            {
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }

            object[] reply;
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", address.Uri.AbsolutePath.Trim('/'), PipeDirection.InOut))
                {
                    pipe.Connect(ConnectTimeoutMilliseconds);
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(pipe, new object[] { call.MethodName, call.Args });
                    reply = (object[])formatter.Deserialize(pipe);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is TimeoutException || ex is SerializationException)
            {
                return new ReturnMessage(new CommunicationException("No service answers at " + address.Uri + ": " + ex.Message, ex), call);
            }

            if (reply[0] != null)
            {
                return new ReturnMessage(new FaultException((string)reply[0]), call);
            }
            object[] args = (object[])reply[2];
            return new ReturnMessage(reply[1], args, args.Length, call.LogicalCallContext, call);
        }
    }
}
