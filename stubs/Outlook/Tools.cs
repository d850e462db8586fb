// Stand-in for Microsoft.Office.Tools.AddIn, the VSTO base class of an add-in's ThisAddIn.
using System;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace Microsoft.Office.Tools
{
    public class AddIn : IAddInServiceRequest
    {
        private readonly IHostItemProvider hostItemProvider;
        private readonly IRuntimeServiceProvider runtimeServiceProvider;

        /// <summary>
        /// primaryCookie, container and identifier are ignored in this stub.
        /// </summary>
        public AddIn(IHostItemProvider hostItemProvider, IRuntimeServiceProvider runtimeServiceProvider, string primaryCookie, object container, string identifier)
        {
            this.hostItemProvider = hostItemProvider;
            this.runtimeServiceProvider = runtimeServiceProvider;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected void BeginInit() { }
        protected void EndInit() { }

        protected virtual void OnStartup()
        {
            if (Startup != null) Startup(this, EventArgs.Empty);
        }

        public virtual void OnShutdown()
        {
            if (Shutdown != null) Shutdown(this, EventArgs.Empty);
        }

        /// <summary>Overridden by an add-in that offers a service such as the ribbon; none by default.</summary>
        protected virtual object RequestService(Guid serviceGuid)
        {
            return null;
        }

        object IAddInServiceRequest.RequestService(Guid serviceGuid)
        {
            return RequestService(serviceGuid);
        }
    }
}
