/*
 * Connects a Windows Workflow Foundation runtime with host code. A workflow calls MVDataUpdate
 * through the external data exchange interface. The connector stores the DataSet and asks the
 * shared WorkflowMVDataService to raise its MVDataUpdate event, and handlers then call Read to get
 * the stored data. CreateDataService must run before any of this: it registers the exchange
 * service and connector with the runtime and keeps one service object in a static slot on the
 * connector. Later calls reuse that object and change only its instance ID.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;
using System.Workflow.Runtime;
using System.Workflow.Activities;

namespace MVDataService
{
    public class WorkflowMVDataService
    {
        /// <summary>
        /// Set only by the first CreateDataService call; a runtime passed on later calls is not
        /// stored.
        /// </summary>
        private static WorkflowRuntime _workflowRuntime = null;
        private static ExternalDataExchangeService _dataExchangeService = null;
        private static MVDataConnector _dataConnector = null;
        private static Object _syncLock = new Object();

        //MVDataUpdate
        private EventHandler<MVDataAvailableArgs> _MVDataUpdate;
        public event EventHandler<MVDataAvailableArgs> MVDataUpdate
        {
            // Synchronized accessors lock on this instance, so handler changes are serialized
            // against each other; RaiseMVDataUpdateEvent reads the delegate once, so needs no lock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _MVDataUpdate += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _MVDataUpdate -= value;
            }
        }
        //MVDataUpdate
        private Guid _instanceID = Guid.Empty;
        public System.Guid InstanceID
        {
            get
            {
                return _instanceID;
            }
            set
            {
                _instanceID = value;
            }
        }
        /// <summary>
        /// Creates or reuses the one process-wide service. Example: a first call with runtime R and
        /// ID A adds an exchange service and connector to R and builds a service for A. A second
        /// call with ID B returns that same object, which now reports B.
        /// </summary>
        public static WorkflowMVDataService CreateDataService(Guid instanceID, WorkflowRuntime workflowRuntime)
        {
            lock (_syncLock)
            {
                if (_workflowRuntime == null)
                {
                    _workflowRuntime = workflowRuntime;
                }
                if (_dataExchangeService == null)
                {
                    _dataExchangeService = new ExternalDataExchangeService();
                    _workflowRuntime.AddService(_dataExchangeService);
                }
                // The connector is looked up on the stored runtime, where the exchange service puts it.
                MVDataConnector tempConnector = (MVDataConnector)_workflowRuntime.GetService(typeof(MVDataConnector));
                // Null means no connector is registered yet, so a new one is added through the
                // exchange service; otherwise the existing one is reused so that one connector
                // receives workflow calls.
                if (tempConnector == null)
                {
                    _dataConnector = new MVDataConnector();
                    _dataExchangeService.AddService(_dataConnector);
                }
                else
                {
                    _dataConnector = tempConnector;
                }
                // The service lives in the connector's static slot, so every caller in the process
                // shares it whatever instance ID they pass.
                WorkflowMVDataService dataService = MVDataConnector.MVDataService;
                if (dataService == null)
                {
                    dataService = new WorkflowMVDataService(instanceID);
                    MVDataConnector.MVDataService = dataService;
                }
                else
                {
                    dataService.InstanceID = instanceID;
                }
                return dataService;
            }
        }
        /// <summary>
        /// Returns the shared service set up by CreateDataService and throws if none has been
        /// created yet.
        /// </summary>
        public static WorkflowMVDataService GetRegisteredWorkflowDataService(Guid instanceID)
        {
            lock (_syncLock)
            {
                WorkflowMVDataService dataService = MVDataConnector.MVDataService;
                if (dataService == null)
                {
                    throw new Exception("Error configuring data service...service cannot be null.");
                }

                return dataService;
            }
        }
        /// <summary>
        /// Private, so instances come only from CreateDataService; the constructor itself registers
        /// the new object in the connector's static slot.
        /// </summary>
        private WorkflowMVDataService(Guid instanceID)
        {
            _instanceID = instanceID;
            MVDataConnector.MVDataService = this;
        }
        ~WorkflowMVDataService()
        {
            _workflowRuntime = null;
            _dataExchangeService = null;
            _dataConnector = null;
        }
        /// <summary>
        /// Gives the DataSet most recently sent by a workflow, or null before the first update.
        /// </summary>
        public DataSet Read()
        {
            return _dataConnector.MVData;
        }
        //MVDataUpdate
        public void RaiseMVDataUpdateEvent()
        {
            if (_workflowRuntime == null) _workflowRuntime = new WorkflowRuntime();
            _workflowRuntime.GetWorkflow(_instanceID);
            // The event args carry the current instance ID; the null-conditional call skips
            // raising when no handler is attached.
            _MVDataUpdate?.Invoke(this, new MVDataAvailableArgs(_instanceID));
        }
        //MVDataUpdate

    }

    /// <summary>
    /// Connector between workflow and host applications
    /// </summary>
    public sealed class MVDataConnector : IMVDataService
    {
        #region Static Members
        /// <summary>
        /// The one service shared by all connectors; MVDataUpdate calls through it, so it must be
        /// set before a workflow sends data.
        /// </summary>
        private static WorkflowMVDataService _service = null;
        private static Object _syncLock = new Object();

        /// <summary>
        /// Static property that represent the current workflow service instance
        /// </summary>
        public static WorkflowMVDataService MVDataService
        {
            get
            {
                return _service;
            }

            // Assigning null throws InvalidOperationException, so once set the slot can be
            // replaced but never cleared.
            set
            {
                if (value != null)
                {
                    lock (_syncLock)
                    {
                        if (value != null)
                        {
                            _service = value;
                        }
                        else
                        {
                            throw new InvalidOperationException("You must provide a service instance.");
                        }
                    }
                }
                else
                {
                    throw new InvalidOperationException("You must provide a service instance.");
                }
            }
        }
        #endregion

        #region Instance property
        DataSet _dataValue = null;
        public DataSet MVData
        {
            get
            {
                return _dataValue;
            }
        }
        #endregion

        #region Constructor

        public MVDataConnector()
        {
        }

        #endregion

        #region Implementation of IMVDataService (ExternalDataExchangeService conventions)

        /// <summary>
        /// Stores the DataSet before raising the event, so handlers that call Read already see the
        /// new data.
        /// </summary>
        public void MVDataUpdate(DataSet mvData)
        {
            _dataValue = mvData;
            _service.RaiseMVDataUpdateEvent();
        }

        #endregion
    }

    [Serializable]
    public class MVDataAvailableArgs : ExternalDataEventArgs
    {
        public MVDataAvailableArgs(Guid instanceId) : base(instanceId) { }
    }

    /// <summary>
    /// This attribute lets ExternalDataExchangeService accept implementations of the interface,
    /// such as MVDataConnector, through AddService.
    /// </summary>
    [ExternalDataExchange]
    public interface IMVDataService
    {
        /// <summary>
        /// Send a MV data update request from workflow
        /// </summary>
        void MVDataUpdate(DataSet mvData);
    }
}
