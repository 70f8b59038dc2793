// Stand-in for the Windows Workflow Foundation 3 runtime (System.Workflow.Runtime and
// System.Workflow.Activities), a host that can't be had under Mono. It keeps the services that a
// host adds and finds them by type; it runs no workflows.
using System;
using System.Collections.Generic;
using System.Workflow.Activities;

namespace System.Workflow.Runtime
{
    public class WorkflowRuntime
    {
        private readonly List<object> _services = new List<object>();

        public void AddService(object service)
        {
            _services.Add(service);
            ExternalDataExchangeService exchangeService = service as ExternalDataExchangeService;
            if (exchangeService != null)
            {
                exchangeService.Runtime = this;
            }
        }

        /// <summary>
        /// Returns the first added service that is of the given class or implements the given interface, else null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return _services.Find(serviceType.IsInstanceOfType);
        }

        public WorkflowInstance GetWorkflow(Guid instanceId)
        {
            return new WorkflowInstance();
        }
    }

    /// <summary>
    /// A plain handle: this stand-in runs no workflows.
    /// </summary>
    public class WorkflowInstance
    {
    }
}

namespace System.Workflow.Activities
{
    using System.Workflow.Runtime;

    public class ExternalDataExchangeService
    {
        internal WorkflowRuntime Runtime { get; set; }

        /// <summary>
        /// Adds a data exchange service to the runtime that this exchange service was added to.
        /// </summary>
        public void AddService(object service)
        {
            if (Runtime == null)
            {
                throw new InvalidOperationException("The exchange service must be added to a workflow runtime first.");
            }
            Runtime.AddService(service);
        }
    }

    [Serializable]
    public class ExternalDataEventArgs : EventArgs
    {
        public ExternalDataEventArgs(Guid instanceId)
        {
            InstanceId = instanceId;
        }

        public Guid InstanceId { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class ExternalDataExchangeAttribute : Attribute
    {
    }
}
