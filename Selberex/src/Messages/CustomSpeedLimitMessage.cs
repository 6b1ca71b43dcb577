/*
 * Asks for a custom speed limit and carries the callbacks for a chosen value or a cancel.
 */
using System;

namespace Selberex.Messages
{
	internal class CustomSpeedLimitMessage
	{
		public CustomSpeedLimitMessage(Action<int> action, Action<SpeedLimit> canceledAction, SpeedLimit previous)
		{
			Action = action;
			CanceledAction = canceledAction;
			// The limit that was active before, for restoring on cancel.
			Previous = previous;
		}

		public Action<int> Action { get; set; }

		public Action<SpeedLimit> CanceledAction { get; set; }

		public SpeedLimit Previous { get; set; }
	}
}
