/*
 * Event payloads: NewMessageEventArgs carries a job's text, while InfoEventArgs packs a job's ID,
 * name, the job itself and optional text.
 */
using System;

namespace TexturePacking.Entities {
	public class NewMessageEventArgs : EventArgs
	{
		public string Content { get; set; }
	}

	public class InfoEventArgs : EventArgs
	{
		public int ID { get; private set; }
		public string Name { get; private set; }
		public string Content { get; private set; }
		public Job Job { get; private set; }

		public InfoEventArgs(int id, string name, Job job, string content = null)
		{
			this.ID = id;
			this.Name = name;
			this.Content = content;
			this.Job = job;
		}
	}
}
