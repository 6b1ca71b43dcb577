/*
 * Plain data carrier pairing a message string with a default-message flag and a display duration,
 * all settable after construction.
 */
using System;

namespace Selberex.Messages
{
    class PushLCDMessageMessage
    {
        /// <summary>
        /// Leaving out visible gives new TimeSpan(), a zero duration, and isDefaultMessage defaults
        /// to false.
        /// </summary>
        public PushLCDMessageMessage(string message, bool isDefaultMessage = false, TimeSpan visible = new TimeSpan())
        {
            Message = message;
            IsDefaultMessage = isDefaultMessage;
            Visible = visible;
        }

        public string Message { get; set; }
        public bool IsDefaultMessage { get; set; }
        public TimeSpan Visible { get; set; }
    }
}
