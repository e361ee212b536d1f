using System;
using System.Collections.Generic;

// Runtime support of the mixed image: module load errors, the unload handler list and the
// native startup state Module1 reads and writes.
namespace CrtImplementationDetails
{
	internal enum Progress
	{
		Unknown
	}

	internal enum __scrt_native_startup_state
	{
		__scrt_native_startup_not_initialized
	}

	/// <summary>
	/// A native holder of a managed T: the first 8 bytes hold a GCHandle to it.
	/// </summary>
	internal struct gcroot<T>
	{
		internal long handle;
	}

	internal struct LanguageSupport
	{
		internal gcroot<string> errorMessage;
	}

	internal class ThisModule
	{
	}

	[Serializable]
	internal class ModuleLoadException : Exception
	{
		internal ModuleLoadException(string message)
			: base(message)
		{
		}

		internal ModuleLoadException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}

	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
			: base(message, innerException)
		{
			NestedException = nestedException;
		}

		internal Exception NestedException { get; }
	}

	/// <summary>
	/// Runs the registered handlers, last registered first, once when the app domain unloads or the
	/// process exits.
	/// </summary>
	internal sealed class ModuleUninitializer
	{
		internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		private readonly Stack<EventHandler> _handlers = new Stack<EventHandler>();

		private ModuleUninitializer()
		{
			AppDomain.CurrentDomain.DomainUnload += SingletonDomainUnload;
			AppDomain.CurrentDomain.ProcessExit += SingletonDomainUnload;
		}

		internal void AddHandler(EventHandler handler)
		{
			lock (_handlers)
			{
				_handlers.Push(handler);
			}
		}

		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			lock (_handlers)
			{
				while (_handlers.Count > 0)
				{
					_handlers.Pop()(source, arguments);
				}
			}
		}
	}
}
