using Zaldatec.ews;
using System;

namespace Zaldatec
{
	/// <summary>
	/// Serializable summary of one message: sender, recipient, sent and received times, subject and
	/// link, all kept as strings.
	/// </summary>
	[Serializable]
	public class info
	{
		public string from;
		public string to;
		public string senttime;
		public string receivedtime;
		public string subject;
		public string uri;

		/// <summary>
		/// Parameterless constructor kept so the type can be deserialized.
		/// </summary>
		public info() { }

		public info(string from,
			string to,
			string senttime,
			string receivedtime,
			string subject,
			string uri)
		{
			this.from = from;
			this.to = to;
			this.senttime = senttime;
			this.receivedtime = receivedtime;
			this.subject = subject;
			this.uri = uri;
		}
	}
}
