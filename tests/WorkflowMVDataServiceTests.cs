/*
 * Checks with xUnit how WorkflowMVDataService registers on a WorkflowRuntime, how it is looked up
 * by instance, and how an update sent through the runtime's IMVDataService reaches handlers on the
 * host side. Each test registers through CreateDataService. It then either inspects the services
 * the runtime finds by type, or calls MVDataUpdate on the IMVDataService the runtime returns and
 * records what a handler saw. Handlers are removed after each call, so tests sharing the one
 * service see no leftover subscribers.
 */
using System;
using System.Data;
using System.Workflow.Runtime;
using Xunit;

namespace MVDataService.Tests
{
    public class WorkflowMVDataServiceTests
    {
        // The data service is one per process: the lookup before any registration is taken once,
        // before any test runs, and every test shares one runtime.
        private static readonly Exception _lookupBeforeRegister = Record.Exception(() => WorkflowMVDataService.GetRegisteredWorkflowDataService(Guid.NewGuid()));
        private static readonly WorkflowRuntime _runtime = new WorkflowRuntime();

        [Fact]
        public void RegisterReusesTheServiceAndRetargetsIt()
        {
            Guid first = Guid.NewGuid();
            Guid second = Guid.NewGuid();
            WorkflowMVDataService service = WorkflowMVDataService.CreateDataService(first, _runtime);
            Assert.Equal(first, service.InstanceID);
            // A second CreateDataService returns the same object and moves its InstanceID to the
            // new id.
            Assert.Same(service, WorkflowMVDataService.CreateDataService(second, _runtime));
            Assert.Equal(second, service.InstanceID);
            Assert.NotNull(_runtime.GetService(typeof(MVDataConnector)));
            // Looking up by class and by interface reaches the same registered object.
            Assert.Same(_runtime.GetService(typeof(MVDataConnector)), _runtime.GetService(typeof(IMVDataService)));
        }

        [Fact]
        public void RegisterOnASecondRuntimeKeepsTheConnectorThatWorkflowsReach()
        {
            WorkflowMVDataService service = WorkflowMVDataService.CreateDataService(Guid.NewGuid(), _runtime);
            // Registering on a fresh runtime must not cut off the connector already added to the
            // shared runtime, which the update below goes through.
            WorkflowMVDataService.CreateDataService(Guid.NewGuid(), new WorkflowRuntime());
            DataSet parts = new DataSet("Parts");
            DataSet read = null;
            EventHandler<MVDataAvailableArgs> handler = (sender, e) => read = service.Read();
            service.MVDataUpdate += handler;

            ((IMVDataService)_runtime.GetService(typeof(IMVDataService))).MVDataUpdate(parts);
            service.MVDataUpdate -= handler;

            Assert.Same(parts, read);
        }

        [Fact]
        public void LookUpThrowsBeforeRegisterThenReturnsTheService()
        {
            // This message comes from the lookup recorded during type initialization, before any
            // test had registered a service.
            Assert.Equal("Error configuring data service...service cannot be null.", _lookupBeforeRegister.Message);
            WorkflowMVDataService service = WorkflowMVDataService.CreateDataService(Guid.NewGuid(), _runtime);
            Assert.Same(service, WorkflowMVDataService.GetRegisteredWorkflowDataService(service.InstanceID));
        }

        [Fact]
        public void UpdateFromAWorkflowReachesTheHostHandler()
        {
            Guid instance = Guid.NewGuid();
            WorkflowMVDataService service = WorkflowMVDataService.CreateDataService(instance, _runtime);
            DataSet sent = new DataSet("Parts");
            Guid seenInstance = Guid.Empty;
            DataSet read = null;
            int removedCalls = 0;
            EventHandler<MVDataAvailableArgs> removed = (sender, e) => removedCalls++;
            EventHandler<MVDataAvailableArgs> handler = (sender, e) =>
            {
                seenInstance = e.InstanceId;
                read = service.Read();
            };
            service.MVDataUpdate += removed;
            service.MVDataUpdate += handler;
            // Subscribing and then removing a handler checks that removal takes effect, so
            // removedCalls must stay 0.
            service.MVDataUpdate -= removed;

            ((IMVDataService)_runtime.GetService(typeof(IMVDataService))).MVDataUpdate(sent);
            service.MVDataUpdate -= handler;

            // The event args carry the instance id that this test registered last.
            Assert.Equal(instance, seenInstance);
            Assert.Same(sent, read);
            Assert.Equal(0, removedCalls);
        }
    }
}
