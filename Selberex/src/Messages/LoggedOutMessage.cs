/*
 * Empty marker message that carries no data beyond its type.
 */
using GalaSoft.MvvmLight;

namespace Selberex.Messages
{
	class LoggedOutMessage
	{
	}
}
