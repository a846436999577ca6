using System;

namespace TexturePacking.Entities
{
	/// <summary>
	/// Delegate information that send messages on new events
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	public delegate void NewMessageEventHandler(object sender, NewMessageEventArgs e);
}
