using System;
using System.Windows.Input;

namespace DataDownloader.Common
{
    /// <summary>
    ///     sets cursor to the wait symbol when the program is waiting for request to be completed
    /// </summary>
    class HourGlass : IDisposable
    {
        private Cursor _previousCursor;
        /// <summary>
        /// Saves the current override cursor so Dispose can put it back. Use it in a using block.
        /// </summary>
        public HourGlass()
        {
            _previousCursor = Mouse.OverrideCursor;

            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            // If the saved cursor was already Wait, an outer HourGlass is active, so the override
            // stays Wait until that outer one is disposed.
            if (_previousCursor == Cursors.Wait)
            {
                _previousCursor = Cursors.Arrow;
            } else
            {
                Mouse.OverrideCursor = _previousCursor;
            }

        }
    }
}
