using System;
using System.Data;
using System.Workflow.Runtime;
using MVDataService;

namespace Example
{
    /// <summary>
    /// Does a host's part and its workflow's: sends the DataSet in the XML file named on the command
    /// line from the workflow's side, and prints what the host's handler gets.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            DataSet mvData = new DataSet();
            mvData.ReadXml(args[0]);

            WorkflowRuntime runtime = new WorkflowRuntime();
            Guid instanceID = Guid.NewGuid();
            WorkflowMVDataService.CreateDataService(instanceID, runtime);
            WorkflowMVDataService dataService = WorkflowMVDataService.GetRegisteredWorkflowDataService(instanceID);
            dataService.MVDataUpdate += (sender, e) =>
            {
                Console.WriteLine("Instance " + e.InstanceId);
                dataService.Read().WriteXml(Console.Out);
                Console.WriteLine();
            };

            IMVDataService workflowSide = (IMVDataService)runtime.GetService(typeof(IMVDataService));
            workflowSide.MVDataUpdate(mvData);
        }
    }
}
