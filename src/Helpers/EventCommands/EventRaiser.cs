using System;

namespace DataDownloader.Helpers.EventCommands
{
    /// <summary>
    ///     https://stackoverflow.com/questions/95143/c-sharp-events-pattern-to-raise-event
    ///     used to raise an event
    /// </summary>
    public static class EventRaiser
    {
        /// <summary>
        ///     raises event
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="sender"></param>
        public static void Raise(this EventHandler handler, object sender)
        {
            // Returns quietly when no handler is attached, so callers need not test for null.
            if (handler == null)
                return;
            // Handlers always get EventArgs.Empty, so no data travels with the event.
            handler(sender, EventArgs.Empty);
        }
    }
}
