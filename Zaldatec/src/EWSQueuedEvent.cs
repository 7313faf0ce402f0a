using Zaldatec.ews;

namespace Zaldatec
{
	/// <summary>
	/// A change event waiting to be processed, tagged with the index of the subscriber it came
	/// from.
	/// </summary>
	public class EWSQueuedEvent
	{
		public BaseObjectChangedEventType nEvent;
		public int subscriberIndex;

		public EWSQueuedEvent(BaseObjectChangedEventType nEvent, int subscriberIndex)
		{
			this.nEvent = nEvent;
			this.subscriberIndex = subscriberIndex;
		}
	}
}
