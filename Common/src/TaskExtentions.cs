/*
 * Lets a caller react to one exception of a chosen type from a faulted task. Null or non-faulted
 * tasks are ignored; the direct inner exception is preferred, otherwise the first matching inner
 * exception is used.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Common
{
	public static class TaskExtentions
	{
		public static void HandleException<TException>(this Task task, Action<TException> action) where TException : Exception
		{
			if (task?.IsFaulted != true)
			{
				return;
			}

			if (task.Exception.InnerException is TException exception)
			{
				action(exception);
				return;
			}

			var specificTypeException = task.Exception.InnerExceptions.FirstOrDefault(e => e is TException) as TException;
			if (specificTypeException != null)
			{
				action(specificTypeException);
			}
		}
	}
}
