using System;

namespace TexturePacking.Entities
{    
    /// <summary>
    /// Delegate information that send messages on new events
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void InfoEventHandler(object sender, InfoEventArgs e);

    public enum InfoStatus
    {
        /// <summary>
        /// The lower-case names are the members themselves, so renaming them changes any text taken
        /// from them.
        /// </summary>
        waiting, running, finished, error, updated
    }
}
