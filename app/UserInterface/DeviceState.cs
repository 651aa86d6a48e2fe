/*
 * Holds the one workflow event a scale device is currently in, plus its model, serial number and
 * scale client. AddOrUpdate sets or clears that slot according to each event's WorkflowAction;
 * DoNothing and Unknown events leave it unchanged.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public abstract class DeviceState
	{

		public virtual IUserEvent CurrentWorkflowEvent
		{
			get; private set;
		}

		public virtual void AddOrUpdate(IUserEvent userEvent)
		{
			switch (userEvent.WorkflowAction)
			{
				case WorkflowAction.StartWorkflow:
					CurrentWorkflowEvent = userEvent;
					break;
				case WorkflowAction.UpdateWorkflow:
					// Updates apply only while a batch event is current, so with no current event
					// the update is dropped.
					if (CurrentWorkflowEvent is IBatchEvent && userEvent is IBatchEvent)
					{
						CurrentWorkflowEvent = userEvent;
					}
					break;
				case WorkflowAction.StopWorkflow:
					CurrentWorkflowEvent = null;
					break;
			}
		}

		public virtual Domain.ScaleModel ScaleModel { get; set; }

		public string SerialNumber { get; set; }

		public IScaleInterface ScaleClient { get; set; }
	}
}
