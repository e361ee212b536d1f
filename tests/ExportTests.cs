using System;
using System.Collections.Generic;
using System.Globalization;
using Lanratra.Export;
using Lanratra.Export.Contract.Enums;
using Lanratra.Media.Contract.DataClasses;
using Lanratra.Media.Contract.Enums;
using Lanratra.Media.Contract.Exception;
using Lanratra.Media.Contract.Interfaces;
using Xunit;

namespace Lanratra.Tests
{
	public class ExportTests
	{
		static readonly ICameraIdentifier Camera = new CameraIdentifier(7, "Gate", Guid.NewGuid());

		/// <summary>
		/// Both ends are nonzero and start lies before stop, as ExportRange requires.
		/// </summary>
		static List<IExportSequence> OneSequence() =>
			new List<IExportSequence> { new ExportSequence(Camera, new ExportRange(1000, 2000), false) };

		[Fact]
		public void SettingsFromSplitSequencesKeepNameFormatAndSequenceId()
		{
			var video = new VideoDefinition { SampleWidth = 640, SampleHeight = 480 };
			// The sequence is 60000 ms with the privacy mask suppressed, and its two 30000 ms
			// halves must keep its id, camera, video definition and flag.
			var whole = new ExportSequence(Camera, new ExportRange(1000, 61000), true) { VideoDefinition = video };
			var parts = new List<IExportSequence>
			{
				whole.Split(new ExportRange(1000, 31000)),
				whole.Split(new ExportRange(31000, TimeSpan.FromSeconds(30)))
			};

			var settings = new ExportSettings("gate.avi", ExportFormat.AVI, parts);

			Assert.Equal("gate.avi", settings.ExportFileName);
			Assert.Equal(ExportFormat.AVI, settings.ExportFormat);
			Assert.Equal(2, settings.ExportSequences.Count);
			foreach (var part in settings.ExportSequences)
			{
				Assert.Equal(whole.SequenceId, part.SequenceId);
				Assert.Same(Camera, part.Camera);
				Assert.Same(video, part.VideoDefinition);
				Assert.True(part.SuppressPrivacyMask);
				Assert.Equal(30000, part.Duration);
			}
			Assert.Equal(new[] { 1000L, 31000L }, new[] { parts[0].StartTime, parts[1].StartTime });
			Assert.Equal(new[] { 31000L, 61000L }, new[] { parts[0].StopTime, parts[1].StopTime });
			// Split shares the image processor collection rather than copying it.
			Assert.Same(whole.ImageProcessors, parts[1].ImageProcessors);
			// Only Split keeps an id; each new sequence gets its own.
			Assert.NotEqual(whole.SequenceId, new ExportSequence(Camera, new ExportRange(1000, 2000), false).SequenceId);
		}

		[Fact]
		public void ExportRangeRejectsZeroEqualReversedAndNonPositiveDuration()
		{
			// Zero at either end is out of range, and this is checked before equality and order.
			Assert.Equal("start", Assert.Throws<ArgumentOutOfRangeException>(() => new ExportRange(0, 5)).ParamName);
			Assert.Equal("stop", Assert.Throws<ArgumentOutOfRangeException>(() => new ExportRange(5, 0)).ParamName);
			Assert.Contains("same value", Assert.Throws<ArgumentException>(() => new ExportRange(5, 5)).Message);
			Assert.Contains("greater than stop", Assert.Throws<ArgumentException>(() => new ExportRange(6, 5)).Message);

			Assert.Equal("start", Assert.Throws<ArgumentOutOfRangeException>(() => new ExportRange(0, TimeSpan.FromSeconds(1))).ParamName);
			Assert.Equal("duration", Assert.Throws<ArgumentOutOfRangeException>(() => new ExportRange(5, TimeSpan.Zero)).ParamName);
			Assert.Equal("duration", Assert.Throws<ArgumentOutOfRangeException>(() => new ExportRange(5, TimeSpan.FromMilliseconds(-1))).ParamName);
		}

		[Fact]
		public void ExportRangeComputesDurationAndTruncatesMilliseconds()
		{
			var range = new ExportRange(1000, 4000);
			Assert.Equal(3000, range.Duration);

			// 1.9 ms (19000 ticks) keeps 1 ms.
			var truncated = new ExportRange(1000, TimeSpan.FromTicks(19000));
			Assert.Equal(1001, truncated.Stop);
			Assert.Equal(1, truncated.Duration);
		}

		[Fact]
		public void CameraIdentifierRejectsNonPositiveIds()
		{
			Assert.Throws<ArgumentException>(() => new CameraIdentifier(0, "Gate", Guid.Empty));
			Assert.Throws<ArgumentException>(() => new CameraIdentifier(-1, "Gate", Guid.Empty));
			// A null camera name is accepted.
			Assert.Equal(1, new CameraIdentifier(1, null, Guid.Empty).CameraId);
		}

		[Fact]
		public void ExportSettingsChecksSequencesThenNameThenFormat()
		{
			var empty = new List<IExportSequence>();
			// The checks run in order. An empty list fails before the empty name and NONE are
			// looked at; then an empty name throws ArgumentNullException for fileName; only then
			// is the format checked.
			Assert.Equal("No sequence configured!",
				Assert.Throws<ArgumentException>(() => new ExportSettings("", ExportFormat.NONE, empty)).Message);
			Assert.Equal("fileName",
				Assert.Throws<ArgumentNullException>(() => new ExportSettings("", ExportFormat.NONE, OneSequence())).ParamName);
			Assert.Equal("Export format is not set appropriately!",
				Assert.Throws<ArgumentException>(() => new ExportSettings("a.avi", ExportFormat.NONE, OneSequence())).Message);
		}

		[Fact]
		public void VideoDefinitionSwapsOutputSizeWhenRotated()
		{
			var video = new VideoDefinition { SampleWidth = 640, SampleHeight = 480 };
			Assert.Equal((640, 480), (video.OutputWidth, video.OutputHeight));
			video.Rotate = true;
			Assert.Equal((480, 640), (video.OutputWidth, video.OutputHeight));
		}

		[Fact]
		public void PaddingAnyIsTrueForAnyNonZeroEdge()
		{
			Assert.False(new Padding().Any);
			Assert.True(new Padding { Right = 2 }.Any);
			// A negative edge counts as set.
			Assert.True(new Padding { Top = -1 }.Any);
		}

		[Fact]
		public void ExportSummaryReportsPercentAndText()
		{
			var culture = CultureInfo.CurrentCulture;
			// Invariant culture fixes the decimal point in "1.5min" and "12.345", and the finally
			// restores the caller's culture for other tests.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			try
			{
				var ok = new ExportSummary(ExportStatus.Success) { TotalDuration = 1000, TotalPosition = 250, Runtime = TimeSpan.FromSeconds(90) };
				Assert.Equal(25, ok.GetPercent());
				// 90 s is 1.5 min and 1000 ms prints as 1 s; lines end with "\n\r" in that order.
				Assert.Equal("Duration (in sec): 1 / Running time: 1.5min\n\r", ok.ToString());

				var failed = new ExportSummary(ExportStatus.Failed, new ExportNoVideoDataException("no video"), OneSequence()[0]) { TotalDuration = 12345 };
				// 12345 ms is 12.345 s, and an exception's message is appended after the line end.
				Assert.Equal("Duration (in sec): 12.345 / Running time: 0min\n\rError message: 'no video'", failed.ToString());
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}
	}
}
