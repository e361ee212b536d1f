/*
 * Builds export sequences for one camera, splits the first into two halves, wraps them in AVI
 * export settings and prints each part. It then prints a summary and shows the settings
 * constructor refusing format NONE.
 */
using System;
using System.Collections.Generic;
using Lanratra.Export;
using Lanratra.Export.Contract.Enums;
using Lanratra.Media.Contract.DataClasses;
using Lanratra.Media.Contract.Enums;
using Lanratra.Media.Contract.Interfaces;

namespace Examples
{
	/// <summary>
	/// Describes an export of one camera, splits a sequence, makes AVI settings and reports a summary.
	/// </summary>
	public static class ExportExample
	{
		public static void Run()
		{
			var camera = new CameraIdentifier(1, "Entrance", Guid.NewGuid());
			// Times are Unix milliseconds, so 60000 is one minute after start.
			long start = new DateTimeOffset(2024, 1, 1, 8, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
			var first = new ExportSequence(camera, new ExportRange(start, start + 60000), false)
			{
				VideoDefinition = new VideoDefinition { SampleWidth = 640, SampleHeight = 480, VideoCodec = Codec.H264 }
			};
			// The second sequence starts two minutes in and is given a 30-second TimeSpan instead
			// of a stop time.
			var second = new ExportSequence(camera, new ExportRange(start + 120000, TimeSpan.FromSeconds(30)), false);

			// The halves cover start to start+30000 and start+30000 to start+60000, so the list
			// holds three parts of 30 seconds each.
			var sequences = new List<IExportSequence>
			{
				first.Split(new ExportRange(start, start + 30000)),
				first.Split(new ExportRange(start + 30000, start + 60000)),
				second
			};
			var settings = new ExportSettings("entrance.avi", ExportFormat.AVI, sequences);

			Console.WriteLine($"Export {settings.ExportFileName} as {settings.ExportFormat}:");
			foreach (var part in settings.ExportSequences)
			{
				Console.WriteLine($"  camera {part.Camera.CameraId} ({part.Camera.CameraName}) {part.StartTime}..{part.StopTime}, {part.Duration} ms, sequence {part.SequenceId}");
			}

			// GetPercent reports on a position of 250 out of a total duration of 1000.
			var summary = new ExportSummary(ExportStatus.Success) { TotalDuration = 1000, TotalPosition = 250, Runtime = TimeSpan.FromSeconds(3) };
			Console.WriteLine($"Status {summary.Status}, {summary.GetPercent()} %");
			Console.WriteLine(summary.ToString().TrimEnd());

			try
			{
				// The catch expects ArgumentException; any other exception type leaves Run.
				new ExportSettings("entrance.avi", ExportFormat.NONE, sequences);
			}
			catch (ArgumentException e)
			{
				Console.WriteLine("Settings with format NONE: " + e.Message);
			}
		}
	}
}
