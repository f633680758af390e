namespace CanGatewaySetup.Messages
{
    using CanGatewaySetup.Enums;
    using GalaSoft.MvvmLight.Messaging;

    internal class SetWorkflowMessage : MessageBase
    {
        /// <summary>
        /// Chooser collapses on every instance of this message, whatever Workflow holds.
        /// </summary>
        public WorkflowConfiguration Workflow { get; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SetWorkflowMessage"/> class.
        /// </summary>
        /// <param name="sender">Message sender</param>
        private SetWorkflowMessage(object sender, WorkflowConfiguration workflow)
            : base(sender)
        {
            this.Workflow = workflow;
        }
        
        /// <summary>
        /// Creates a new <see cref="SetWorkflowMessage"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns>
        /// A new instance of <see cref="SetWorkflowMessage"/>.
        /// </returns>
        public static SetWorkflowMessage Create(object sender, WorkflowConfiguration workflow)
        {
            return new SetWorkflowMessage(sender, workflow);
        }
    }
}
