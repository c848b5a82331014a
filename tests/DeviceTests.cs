/*
 * Integration tests that talk through DevBase to a meter on /dev/ttyUSB725 and check what comes
 * back from scans, settings, measurements, commands, keys, sweeps and auto-detection. Settings
 * made on the meter carry over between calls, and the assertions rely on that. E725_STUBS names
 * the folder that holds E725Sim.exe and its log of received packets.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using E725dll;
using E7_25;
using Xunit;

namespace E725.Tests
{
	// Прибор - стенд-ин на /dev/ttyUSB725 (stubs/line.sh)
	public class DeviceTests
	{
		private static readonly string Stubs = Environment.GetEnvironmentVariable("E725_STUBS");

		private static DevBase Scanned()
		{
			DevBase dev = new DevBase();
			Assert.True(dev.ScanDev());
			return dev;
		}

		[Fact]
		public void ScanFindsMeterAndMakesItCurrent()
		{
			DevBase dev = new DevBase();
			dev.CurrentDev = "/dev/ttyUSB725";
			// Before a scan, assigning a port leaves CurrentDev at "null". After the scan, a port
			// missing from the list is ignored and the scanned meter stays current.
			Assert.Equal("null", dev.CurrentDev);
			Assert.True(dev.ScanDev());
			Assert.Contains("/dev/ttyUSB725", dev.getDevList.ToArray());
			Assert.Equal("/dev/ttyUSB725", dev.CurrentDev);
			dev.CurrentDev = "/dev/ttyS99";
			Assert.Equal("/dev/ttyUSB725", dev.CurrentDev);
		}

		[Fact]
		public void SettingsReadBackThroughFullResult()
		{
			DevBase dev = Scanned();
			dev.SetFREQ(5000);
			dev.SetBias(-1.5f);
			dev.SetLimit(3);
			dev.SetAVP(true);
			dev.SetMeasureI();
			dev.GetFullResult();
			Assert.Equal(new object[] { 5000, -1.5f, (byte)3, 1, (byte)1 }, new object[] { dev.Freq, dev.Bias, dev.Diap, dev.Flags & 1, dev.Mode });
			dev.SetAVP(false);
			dev.GetFullResult();
			Assert.Equal(0, dev.Flags & 1);
			dev.SetDefault();
			dev.GetFullResult();
			Assert.Equal(new object[] { 1000, 0f, (byte)0, (byte)0 }, new object[] { dev.Freq, dev.Bias, dev.Diap, dev.Mode });
		}

		[Fact]
		public void MeasureGivesLoadThroughMath()
		{
			DevBase dev = Scanned();
			foreach (int f in new[] { 1000, 20000 })
			{
				dev.SetFREQ(f);
				dev.GetFullResult();
				Math_E7_25 m = new Math_E7_25(dev.mZ, dev.Fi, dev.Freq);
				// Rp and Cp are expected to come out at 1000 Ом and 100 nF at both frequencies.
				Assert.InRange(m.Rp, 999, 1001);
				Assert.InRange(m.Cp, 99e-9, 101e-9);
			}
		}

		// Выполняет команды и читает скорость, режим и флаги
		private static int[] After(DevBase dev, params DevBase.ExecCommands[] commands)
		{
			foreach (DevBase.ExecCommands c in commands)
				dev.ExecCommand(c);
			dev.GetFullResult();
			return new int[] { dev.Speed, dev.Mode, dev.Flags };
		}

		[Fact]
		public void CommandsChangeSpeedModeAndFlags()
		{
			DevBase dev = Scanned();
			dev.SetDefault();
			// From the cleared state, the expected result is speed 1, mode 2 and flags 6, meaning
			// bits 2 and 4 are set.
			Assert.Equal(new[] { 1, 2, 6 }, After(dev, DevBase.ExecCommands.setMeasureSpeedNORMAL, DevBase.ExecCommands.startMeasureAUTO,
				DevBase.ExecCommands.setReplaceShemPARALLEL, DevBase.ExecCommands.setAutoChooseParamON));
			Assert.Equal(new[] { 2, 3, 0 }, After(dev, DevBase.ExecCommands.setMeasureSpeedAVERAGE10, DevBase.ExecCommands.startMeasureMANUAL,
				DevBase.ExecCommands.setReplaceShemSERIAL, DevBase.ExecCommands.setAutoChooseParamOFF));
			// Mode is expected to stay 3 from the previous call.
			Assert.Equal(new[] { 0, 3, 0 }, After(dev, DevBase.ExecCommands.setMeasureSpeedQUICK));
		}

		[Fact]
		public void KeysReachMeter()
		{
			DevBase dev = Scanned();
			foreach (DevBase.KeyCodes k in Enum.GetValues(typeof(DevBase.KeyCodes)))
				dev.PushKey(k);
			string[] log = File.ReadAllLines(Path.Combine(Stubs, "E725Sim.log"));
			foreach (DevBase.KeyCodes k in Enum.GetValues(typeof(DevBase.KeyCodes)))
				Assert.Contains("AA " + ((byte)k).ToString("X2"), log);
		}

		[Fact]
		public void GraphSweepsFromFminToFmax()
		{
			DevBase dev = Scanned();
			dev.InitGraph(10000, 100, 5, 0, 0);
			float[] lin = dev.GetGraphResult();
			// A linear 5-point sweep over 100..10000 Hz steps by 2475 Hz. The sixth pair is not
			// filled and reads 0.
			Assert.Equal(new float[] { 100, 2575, 5050, 7525, 10000, 0 }, new[] { lin[0], lin[2], lin[4], lin[6], lin[8], lin[10] });
			Assert.InRange(lin[1], 990, 1000);
			dev.InitGraph(10000, 100, 5, 1, 1);
			float[] log = dev.GetGraphResult();
			Assert.Equal(new double[] { 100, 316, 1000, 3162, 10000 }, new[] { log[0], log[2], log[4], log[6], log[8] }.Select(v => Math.Round(v)));
			// A log sweep multiplies by √10 ≈ 3.162 per step. log[5] is the value in pF at 1000
			// Hz: with x = 2π·1000·1000·100e-9 ≈ 0.628, 100 nF·(1 + 1/x²) ≈ 353300 pF.
			Assert.InRange(log[5], 353000, 353600);
			// больше 100 точек: в результат входят первые 100
			dev.InitGraph(10000, 100, 150, 0, 0);
			// Index 198 is point 99 of a 150-point linear sweep: 100 + 9900·99/149 ≈ 6677.85 Hz.
			Assert.InRange(dev.GetGraphResult()[198], 6677, 6678);
		}

		[Fact]
		public void AutoDetectionReportsPortsComingAndGoing()
		{
			DevBase dev = new DevBase();
			ManualResetEvent found = new ManualResetEvent(false), gone = new ManualResetEvent(false);
			string message = null;
			dev.NewUnknownDeviceDetected += m => found.Set();
			dev.DeviceDisconnected += m => { message = m; gone.Set(); };
			// до сканирования все порты новые
			dev.AutoDetection = true;
			Assert.True(found.WaitOne(5000));
			// порт, который не открывается, после порта прибора
			Process.Start("ln", "-sf gone /dev/ttyUSB727").WaitForExit();
			Assert.True(dev.ScanDev());
			// Reset, so that the wait below only sees the detection of the port socat creates.
			found.Reset();
			// socat links a pseudo-terminal at /dev/ttyUSB726 to a new E725Sim process, so a
			// second meter appears while detection runs.
			Process line = Process.Start("socat", "pty,link=/dev/ttyUSB726,raw,echo=0,ignoreeof \"EXEC:mono " + Stubs + "/E725Sim.exe\"");
			try
			{
				Assert.True(found.WaitOne(5000));
				Assert.True(dev.ScanDev());
				Assert.Contains("/dev/ttyUSB726", dev.getDevList.ToArray());
				Assert.DoesNotContain("null", dev.getDevList.ToArray());
			}
			finally
			{
				File.Delete("/dev/ttyUSB727");
				// Runs even when an assertion fails. Killing socat takes the port away for the
				// disconnect check below.
				Process.Start("kill", line.Id.ToString()).WaitForExit();
			}
			Assert.True(gone.WaitOne(5000));
			Assert.EndsWith("/dev/ttyUSB726.", message);
			dev.AutoDetection = false;
		}
	}
}
