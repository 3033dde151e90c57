// Stand-in for IIS, which is not on this machine, and which Mono can't replace as the code expects
// (no ServiceRoute, and no HttpContext inside a WCF call). This console program does the host's part only:
// it opens RestLocationTrackingServices at <base address>/Tasks, gives each operation call an HttpContext
// whose application state all calls share (as ASP.NET compatibility mode does), and reads its settings
// from src/Web.config, which the build copies beside it as its own config file.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Threading;
using System.Web;
using EasyTrackerWebServices;

namespace EasyTrackerHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // the application's virtual root, as IIS sets it: without it System.Web can't read the config
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            var address = new Uri(new Uri(args.Length > 0 ? args[0] : "http://127.0.0.1:8080/"), "Tasks");
            var host = new WebServiceHost(typeof(RestLocationTrackingServices), address);
            host.Description.Behaviors.Add(new HttpContextBehavior());
            host.Open();
            Console.WriteLine("Listening at " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    internal class HttpContextBehavior : IServiceBehavior
    {
        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher channel in host.ChannelDispatchers)
                foreach (EndpointDispatcher endpoint in channel.Endpoints)
                    foreach (DispatchOperation operation in endpoint.DispatchRuntime.Operations)
                        operation.Invoker = new HttpContextInvoker(operation.Invoker);
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        public void Validate(ServiceDescription description, ServiceHostBase host)
        {
        }
    }

    internal class HttpContextInvoker : IOperationInvoker
    {
        private readonly IOperationInvoker _invoker;

        public HttpContextInvoker(IOperationInvoker invoker)
        {
            _invoker = invoker;
        }

        public bool IsSynchronous { get { return true; } }

        public object[] AllocateInputs()
        {
            return _invoker.AllocateInputs();
        }

        public object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            Uri uri = OperationContext.Current.IncomingMessageHeaders.To;
            HttpContext.Current = new HttpContext(
                new HttpRequest("", uri.GetLeftPart(UriPartial.Path), uri.Query.TrimStart('?')),
                new HttpResponse(TextWriter.Null));
            try
            {
                object result = _invoker.Invoke(instance, inputs, out outputs);
                // WCF on IIS closes a returned stream once the reply is sent; Mono's never does, and a file stays
                // locked: hand on a copy and close the file here
                var stream = result as Stream;
                if (stream != null)
                {
                    using (stream)
                    {
                        var copy = new MemoryStream();
                        stream.CopyTo(copy);
                        copy.Position = 0;
                        return copy;
                    }
                }
                return result;
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
        {
            throw new NotSupportedException();
        }

        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
        {
            throw new NotSupportedException();
        }
    }
}
