namespace Fensanix.Sbo.Logex.Data.BusinessObjects
{
    /// <summary>
    /// A Tordenia windows workflow.
    /// </summary>
    public class TordeniaWorkflowWwf : TordeniaWorkflow
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the workflow type name.
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// Gets or sets the execution type (the UDO name).
        /// </summary>
        public string ExecutionType { get; set; }
    }
}
