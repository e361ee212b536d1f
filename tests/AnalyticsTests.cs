using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanratra.Analytics.Adapter;
using Lanratra.Analytics.Contract.DataClasses;
using Lanratra.Analytics.Contract.Interfaces;
using SeeTec.VcaApi;
using Xunit;
using ContractEnums = Lanratra.Analytics.Contract.Enums;
using VcaAlert = SeeTec.VcaApi.Alert;
using VcaRule = SeeTec.VcaApi.Rule;
using VcaRulePrimitive = SeeTec.VcaApi.RulePrimitive;
using VcaRuleType = SeeTec.VcaApi.RuleType;

namespace Lanratra.Tests
{
	public class AnalyticsTests
	{
		/// <summary>
		/// Frames are one byte per pixel, Width * Height bytes; a frame of any other size gives a
		/// frame size error.
		/// </summary>
		const int Width = 32, Height = 24;

		readonly ChangeDetectionPlugin _plugin;
		readonly PluginAdapter _device;

		public AnalyticsTests() : this(MetaDataMode.MDMSync) { }

		AnalyticsTests(MetaDataMode mode)
		{
			_plugin = new ChangeDetectionPlugin(mode);
			_device = new PluginAdapter(_plugin);
			_device.Init();
		}

		ActiveChannel NewChannel(long id)
		{
			var channel = (ActiveChannel)_device.CreateNewChannel("cam" + id, id, "", 0);
			channel.Init(Width, Height, 256);
			return channel;
		}

		// A black grey frame with a white 4x4 square at (x, y).
		static byte[] Frame(int x, int y)
		{
			// The square stays inside only while x is at most Width - 4 and y at most Height - 4;
			// a larger x spills into the next row.
			var frame = new byte[Width * Height];
			for (int row = y; row < y + 4; row++)
				for (int column = x; column < x + 4; column++)
					frame[row * Width + column] = 255;
			return frame;
		}

		static VcaRule Area(string thirdPartyId, double left, double right, VcaRuleType type = VcaRuleType.RuleAllInfoInAll) =>
			new VcaRule
			{
				ThirdPartyID = thirdPartyId,
				Type = type,
				Primitives = { new VcaRulePrimitive { PolyPoints = { new Point(left, 0), new Point(right, 0), new Point(right, Height), new Point(left, Height) } } }
			};

		[Theory]
		[InlineData(MetaDataMode.MDMSync)]
		[InlineData(MetaDataMode.MDMAsync)]
		public void ProcessedFrameReachesMetaDataAvailableAsObjectTrackingData(MetaDataMode mode)
		{
			var channel = new AnalyticsTests(mode).NewChannel(1);
			var received = new BlockingCollection<MetaData<ObjectTrackingData>>();
			channel.MetaDataAvailable += (s, md) => received.Add(md);

			channel.ProcessFrame(Frame(8, 4), 1000);
			channel.ProcessFrame(Frame(12, 4), 2000);

			Assert.True(received.TryTake(out var first, 30000));
			Assert.True(received.TryTake(out var second, 30000));
			Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 2, DateTimeKind.Utc), second.TimeStamp.ToUniversalTime());
			ObjectTrackingData target = Assert.Single(second.Data);
			// The box spans the old square at x 8 and the new one at x 12, so it is 8 wide. Head
			// and feet are its top and bottom centres, and the centre of mass is the mean of
			// columns 8..15 and rows 4..7.
			Assert.Equal(new Rect(8, 4, 8, 4), target.BoundingBox);
			Assert.Equal(new Point(12, 4), target.CenterOfHead);
			Assert.Equal(new Point(12, 8), target.CenterOfFeet);
			Assert.Equal(new Point(11.5, 5.5), target.CenterOfMass);
			Assert.Equal(Assert.Single(first.Data).Id, target.IdInLastFrame);
			Assert.Equal(ContractEnums.ObjectTrackingClassification.UNKNOWN, target.Classification);
			Assert.False(received.TryTake(out _, 200));
		}

		[Fact]
		public void AlertCarriesItsRulesThirdPartyIdAndAnOutOfRangeIndexGivesEmpty()
		{
			var channel = NewChannel(1);
			ApiChannel plugin = _plugin.Channels.Single();
			// Left covers x 0..16 and right covers 16..32, so the square at x 20..23 lies only in
			// right, which is rule index 1.
			plugin.Rules.Add(Area("left", 0, 16));
			plugin.Rules.Add(Area("right", 16, Width));
			var alerts = new List<Analytics.Contract.DataClasses.Alert>();
			var targets = new List<ObjectTrackingData>();
			channel.AlertOccurred += (s, a) => alerts.Add(a);
			channel.MetaDataAvailable += (s, md) => targets.AddRange(md.Data);

			channel.ProcessFrame(Frame(20, 4), 3000);

			Assert.Equal("right", Assert.Single(alerts).ThirdPartyRuleId);
			Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 3, DateTimeKind.Utc), alerts[0].TimeStamp.ToUniversalTime());
			Assert.Equal(1, Assert.Single(targets).BreakingRule);
			// An index past the two rules, or a negative one, gives an empty id rather than an
			// exception.
			Assert.Equal("", AlertConverter.Convert(plugin, new VcaAlert { AlertingRuleIndex = 2 }).ThirdPartyRuleId);
			Assert.Equal("", AlertConverter.Convert(plugin, new VcaAlert { AlertingRuleIndex = -1 }).ThirdPartyRuleId);
		}

		[Fact]
		public void CameraFrameOfARemotePluginReachesThePassiveChannelAsTrackingDataAndItsRulesAlert()
		{
			var plugin = new ChangeDetectionPlugin(MetaDataMode.MDMSync, DeviceType.DeviceRemote);
			// A remote plugin gets a passive channel, and its frames come from the camera rather
			// than from ProcessFrame.
			var channel = Assert.IsType<PassiveChannelAdapter>(new PluginAdapter(plugin).CreateNewChannel("cam1", 1, "", 0));
			Assert.Equal(0, channel.Init());
			Assert.Equal(ContractEnums.ChannelState.GOOD_VIEW, channel.ChannelState);
			var camera = (ChangeDetectionChannel)plugin.Channels.Single();
			camera.Rules.Add(Area("right", 16, Width));
			var alerts = new List<Analytics.Contract.DataClasses.Alert>();
			var received = new List<MetaData<ObjectTrackingData>>();
			channel.AlertOccurred += (s, a) => alerts.Add(a);
			channel.MetaDataAvailable += (s, md) => received.Add(md);

			camera.SendCameraFrame(Frame(20, 4), Width, Height, 3000);

			ObjectTrackingData target = Assert.Single(Assert.Single(received).Data);
			// With no earlier frame the box is the square alone, and "right" is the only rule, so
			// it has index 0.
			Assert.Equal(new Rect(20, 4, 4, 4), target.BoundingBox);
			Assert.Equal(0, target.BreakingRule);
			Assert.Equal("right", Assert.Single(alerts).ThirdPartyRuleId);
		}

		[Fact]
		public void GetChannelsKeepsOneAdapterPerLivePluginChannel()
		{
			var gone = NewChannel(1);
			var kept = NewChannel(2);
			var replaced = NewChannel(3);
			var goneChanged = 0;
			gone.ChannelChanged += (s, e) => goneChanged++;
			ApiChannel gonePlugin = _plugin.Channels[0];
			// Channel 1 is ended in the plugin and channel 4 is made without the adapter.
			// GetChannels then drops 1, keeps the adapters of 2 and 3, and wraps 4.
			gonePlugin.Dispose();
			_plugin.CreateNewChannel("made by the plugin", 4, "", 0);

			var channels = _device.GetChannels().ToList();

			Assert.Equal(new[] { "2", "3", "4" }, channels.Select(c => c.ThirdPartyId));
			Assert.Same(kept, channels[0]);
			Assert.Same(replaced, channels[1]);
			gonePlugin.GenericParameters = new List<Tuple<string, string>>();
			Assert.Equal(0, goneChanged);

			// Creating id 3 again replaces the old channel 3, which moves to the end of both
			// lists.
			var replacing = _device.CreateNewChannel("again", 3, "", 0);

			Assert.Equal(new[] { kept, channels[2], replacing }, _device.GetChannels());
			Assert.Equal(new[] { "2", "4", "3" }, _plugin.Channels.Select(c => c.ThirdpartyID));
		}

		[Fact]
		public void GetRulesMapsRuleTypesAndSetLanratraRuleIdRenamesOnlyAKnownRule()
		{
			var channel = NewChannel(1);
			_plugin.Channels.Single().Rules.AddRange(new[]
			{
				Area("in", 0, 1), Area("enter", 0, 1, VcaRuleType.RuleEnterLimitedById),
				Area("leave", 0, 1, VcaRuleType.RuleLeaveLimitedById), Area("cross", 0, 1, VcaRuleType.RuleCrossLine)
			});

			// Only a known third-party id is renamed; an unknown one is ignored without an
			// exception, and rules not renamed keep -1.
			channel.SetLanratraRuleId("enter", 42);
			channel.SetLanratraRuleId("unknown", 7);

			var rules = channel.GetRules().ToList();
			Assert.Equal(new List<ContractEnums.RuleType> { ContractEnums.RuleType.InArea, ContractEnums.RuleType.EntersArea, ContractEnums.RuleType.LeavesArea, ContractEnums.RuleType.PassesArea },
				rules.Select(r => r.Type));
			Assert.Equal(new long[] { -1, 42, -1, -1 }, rules.Select(r => r.Id));
			Assert.Equal(new Point(1, Height), rules[0].Primitives.Single().PolyPoints[2]);
		}

		[Fact]
		public void PluginErrorsRaiseMinusOneOnTheDeviceAndThePluginsNumberOnTheChannel()
		{
			var channel = NewChannel(1);
			var deviceErrors = new List<int>();
			var channelErrors = new List<int>();
			_device.ErrorOccurred += (s, e) => deviceErrors.Add(e);
			channel.ErrorOccured += (s, e) => channelErrors.Add(e);
			var metaData = 0;
			channel.MetaDataAvailable += (s, md) => metaData++;

			// The frame has 3 bytes instead of 32 * 24 = 768, so the device reports -1, the
			// channel reports the plugin's own code, and no metadata follows.
			channel.ProcessFrame(new byte[3], 0);

			Assert.Equal(new[] { -1 }, deviceErrors);
			Assert.Equal("Critical error.", _device.GetErrorDescription(-1));
			Assert.Equal("Unknown error 5", _device.GetErrorDescription(5));
			Assert.Equal(new[] { ChangeDetectionChannel.FrameSizeError }, channelErrors);
			Assert.Equal(0, metaData);
		}

		[Fact]
		public void LongToDateTimeClampsWhatDateTimeCannotHold()
		{
			Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 1, DateTimeKind.Utc), TimeConversion.LongToDateTime(1000).ToUniversalTime());
			Assert.Equal(DateTimeKind.Local, TimeConversion.LongToDateTime(1000).Kind);
			// Out-of-range values are clamped, not thrown. long.MaxValue - 2 and 3e14 ms, about
			// 9500 years after 1970 and so past year 9999, give MaxValue; -1e14 ms, about 3170
			// years before 1970, gives MinValue.
			Assert.Equal(DateTime.MaxValue, TimeConversion.LongToDateTime(long.MaxValue));
			Assert.Equal(DateTime.MaxValue, TimeConversion.LongToDateTime(long.MaxValue - 2));
			Assert.Equal(DateTime.MaxValue, TimeConversion.LongToDateTime(300_000_000_000_000));
			Assert.Equal(DateTime.MinValue, TimeConversion.LongToDateTime(long.MinValue));
			Assert.Equal(DateTime.MinValue, TimeConversion.LongToDateTime(-100_000_000_000_000));
		}

		[Fact]
		public void CopyTakesEveryValueInNewListsAndSharesThePredictedChildren()
		{
			var child = new ObjectTrackingData(9);
			var original = new ObjectTrackingData(5)
			{
				Classification = ContractEnums.ObjectTrackingClassification.HUMAN,
				SubtypeHuman = ContractEnums.ObjectTrackingClassificationSubtypeHuman.MALE,
				SubtypeVehicle = ContractEnums.ObjectTrackingClassificationSubtypeVehicle.BUS,
				IdInLastFrame = 4, BoundingBox = new Rect(1, 2, 3, 4), CenterOfHead = new Point(1, 1), CenterOfMass = new Point(2, 2),
				CenterOfFeet = new Point(3, 3), Age = 2.5f, Velocity = Tuple.Create(1f, 2f), BreakingRule = 3, PredictInMs = 40,
				ParentIds = { 3 }, HistoryPath = { new Point(5, 5) }, PredictProperties = { child }
			};

			var copy = original.Copy();

			// Every property must be equal, and list properties must also be new list instances,
			// compared element by element.
			foreach (var property in typeof(ObjectTrackingData).GetProperties())
			{
				object expected = property.GetValue(original), actual = property.GetValue(copy);
				if (expected is System.Collections.IList)
					Assert.NotSame(expected, actual);
				Assert.Equal(expected, actual);
			}
			copy.ParentIds.Add(8);
			Assert.Single(original.ParentIds);
			// Predicted children are not copied; the new list holds the same objects.
			Assert.Same(child, copy.PredictProperties.Single());
		}
	}
}
