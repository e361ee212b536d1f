using System;
using System.Threading;
using System.Windows;
using Lanratra.Analytics.Adapter;
using Lanratra.Analytics.Contract.Interfaces;
using SeeTec.VcaApi;

namespace Examples
{
	/// <summary>
	/// Wraps the stand-in change-detection plugin as an analytics device and feeds one of its channels
	/// a bright square moving into a rule's area, first in the plugin's synchronous mode, then in its asynchronous one;
	/// then the plugin as a remote device, whose passive channel analyses the same frames sent by its camera.
	/// </summary>
	public static class AnalyticsExample
	{
		const int Width = 64, Height = 48;

		public static void Run()
		{
			Run(MetaDataMode.MDMSync);
			Run(MetaDataMode.MDMAsync);
			RunRemote();
		}

		static void RunRemote()
		{
			var plugin = new ChangeDetectionPlugin(MetaDataMode.MDMSync, DeviceType.DeviceRemote);
			var device = new PluginAdapter(plugin);
			Console.WriteLine($"{device.PluginName}, remote: Init {device.Init()}");
			var channel = (PassiveChannel)device.CreateNewChannel("Entrance", 1, "", 0);
			Console.WriteLine($"Passive channel {channel.Name} ({channel.ThirdPartyId}): Init {channel.Init()}");
			var camera = (ChangeDetectionChannel)plugin.Channels[0];
			camera.Rules.Add(DoorRule());
			channel.MetaDataAvailable += (sender, metaData) => Print(metaData);
			channel.AlertOccurred += (sender, alert) => Console.WriteLine($"  alert: rule {alert.ThirdPartyRuleId}");

			for (int i = 0; i < 3; i++)
				camera.SendCameraFrame(Frame(8 + 16 * i, 20), Width, Height, 1000 * (i + 1));
			channel.Dispose();
		}

		static Rule DoorRule() => new Rule
		{
			Name = "Door",
			ThirdPartyID = "door",
			Primitives = { new RulePrimitive { PolyPoints = { new Point(32, 0), new Point(Width, 0), new Point(Width, Height), new Point(32, Height) } } }
		};

		static void Print(Lanratra.Analytics.Contract.DataClasses.MetaData<Lanratra.Analytics.Contract.DataClasses.ObjectTrackingData> metaData)
		{
			foreach (var target in metaData.Data)
			{
				var box = target.BoundingBox;
				Console.WriteLine($"  object {target.Id} at {metaData.TimeStamp.ToUniversalTime():HH:mm:ss} UTC: box x={box.X} y={box.Y} w={box.Width} h={box.Height}");
			}
		}

		static void Run(MetaDataMode mode)
		{
			var plugin = new ChangeDetectionPlugin(mode);
			var device = new PluginAdapter(plugin);
			Console.WriteLine($"{device.PluginName}, {mode}: Init {device.Init()}");
			var channel = (ActiveChannel)device.CreateNewChannel("Entrance", 1, "", 0);
			Console.WriteLine($"Channel {channel.Name} ({channel.ThirdPartyId}): Init {channel.Init(Width, Height, 256)}");
			plugin.Channels[0].Rules.Add(DoorRule());

			var processed = new AutoResetEvent(false);
			channel.MetaDataAvailable += (sender, metaData) =>
			{
				Print(metaData);
				processed.Set();
			};
			channel.AlertOccurred += (sender, alert) => Console.WriteLine($"  alert: rule {alert.ThirdPartyRuleId}");

			for (int i = 0; i < 3; i++)
			{
				channel.ProcessFrame(Frame(8 + 16 * i, 20), 1000 * (i + 1));
				processed.WaitOne(5000);
			}
			channel.Dispose();
		}

		// A black grey frame with a white 8x8 square at (x, y).
		static byte[] Frame(int x, int y)
		{
			var frame = new byte[Width * Height];
			for (int row = y; row < y + 8; row++)
				for (int column = x; column < x + 8; column++)
					frame[row * Width + column] = 255;
			return frame;
		}
	}
}
