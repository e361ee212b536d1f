// Stand-in for the maker's shared framework (SolneDor.Base): logging over log4net, the error codes,
// the product's directories and the periodic system status log, as far as the update server calls them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using log4net;
using log4net.Config;

namespace SolneDor.Base
{
	public interface ILogger
	{
		void Debug(string methodName, string message);
		void Info(string methodName, string message);
		void Warn(string methodName, string message);
		void Error(string methodName, string message);
	}

	public static class LoggerFactory
	{
		public static ILogger GetLogger(Type type)
		{
			// Until the program configures log4net, messages go to the console.
			var repository = LogManager.GetRepository(typeof(LoggerFactory).Assembly);
			if (!repository.Configured)
				BasicConfigurator.Configure(repository);
			return new Logger(LogManager.GetLogger(type));
		}

		private class Logger : ILogger
		{
			private readonly ILog _log;

			public Logger(ILog log) => _log = log;

			public void Debug(string methodName, string message) => _log.Debug($"{methodName}: {message}");
			public void Info(string methodName, string message) => _log.Info($"{methodName}: {message}");
			public void Warn(string methodName, string message) => _log.Warn($"{methodName}: {message}");
			public void Error(string methodName, string message) => _log.Error($"{methodName}: {message}");
		}
	}

	public enum Error
	{
		OK,
		Unknown
	}

	/// <summary>
	/// The product's directories, set by the environment variables LANRATRA_CONFIGURATION_DIRECTORY and
	/// LANRATRA_INSTALLATION_DIRECTORY; without them the program's directory and its "config" folder.
	/// </summary>
	public static class EnvironmentUtils
	{
		public static string GetInstallationDirectory() =>
			System.Environment.GetEnvironmentVariable("LANRATRA_INSTALLATION_DIRECTORY") ?? AppDomain.CurrentDomain.BaseDirectory;

		public static string GetConfigurationDirectory() =>
			System.Environment.GetEnvironmentVariable("LANRATRA_CONFIGURATION_DIRECTORY") ?? Path.Combine(GetInstallationDirectory(), "config");
	}

	/// <summary>
	/// Due times at whole multiples of the interval after midnight, e.g. 15 minutes gives :00, :15, :30, :45.
	/// </summary>
	public class TimerIntervalCalculatorEvenMinutes
	{
		private readonly TimeSpan _interval;

		public TimerIntervalCalculatorEvenMinutes(TimeSpan interval) => _interval = interval;

		public TimeSpan GetTimeUntilNextInterval(DateTime now) =>
			TimeSpan.FromTicks(_interval.Ticks - now.TimeOfDay.Ticks % _interval.Ticks);
	}

	public static class SystemStatusLogging
	{
		private static readonly ILogger _log = LoggerFactory.GetLogger(typeof(SystemStatusLogging));
		private static readonly List<Action> _logInformation = new List<Action>();
		private static Timer _timer;

		public static void RegisterLogInformation(Action logInformation)
		{
			lock (_logInformation) _logInformation.Add(logInformation);
		}

		public static void LogSystemEnvironment()
		{
			_log.Info(nameof(LogSystemEnvironment), $"Machine: {System.Environment.MachineName}, OS: {System.Environment.OSVersion}, CLR: {System.Environment.Version}, 64 bit process: {System.Environment.Is64BitProcess}, processors: {System.Environment.ProcessorCount}");
			lock (_logInformation) _logInformation.ForEach(l => l());
		}

		/// <summary>
		/// Logs the process status at every interval the calculator gives until the process ends.
		/// </summary>
		public static void StartStatusLogging(TimerIntervalCalculatorEvenMinutes intervalCalculator)
		{
			_timer?.Dispose();
			_timer = new Timer(_ =>
			{
				var process = Process.GetCurrentProcess();
				_log.Info(nameof(StartStatusLogging), $"Working set: {process.WorkingSet64 / 1048576} MB, threads: {process.Threads.Count}, up since: {process.StartTime}");
				_timer.Change(intervalCalculator.GetTimeUntilNextInterval(DateTime.Now), Timeout.InfiniteTimeSpan);
			}, null, intervalCalculator.GetTimeUntilNextInterval(DateTime.Now), Timeout.InfiniteTimeSpan);
		}
	}
}
