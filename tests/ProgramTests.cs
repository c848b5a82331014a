/*
 * Offline tests of Math_E7_25 and Graphic, plus one test that opens MainForm against the meter and
 * scans, measures and sweeps with the default control values.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using E7_25;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace E725.Tests
{
	public class ProgramTests
	{
		[Fact]
		public void MathGivesMeasuredValues()
		{
			// For |Z| = 100 Ом at 60°, Rs = 100·cos 60° = 50 and Xs = 86.6. Y = 0.01 См at −60°
			// gives Gp = 0.005, Bp = −0.00866 and Rp = 1/Gp = 200.
			Math_E7_25 m = new Math_E7_25(100, (float)(Math.PI / 3), 1000);
			Assert.Equal(50, m.Rs, 4);
			Assert.Equal(86.6, m.Xs, 1);
			Assert.Equal(0.005, m.Gp, 6);
			Assert.Equal(-0.00866, m.Bp, 5);
			Assert.Equal(0.01, m.ModulY, 6);
			Assert.Equal(-1 / (2 * Math.PI * 1000 * m.Xs), m.Cs, 12);
			Assert.Equal(-0.00866 / (2 * Math.PI * 1000), m.Cp, 8);
			Assert.Equal(86.6 / (2 * Math.PI * 1000), m.Ls, 4);
			Assert.Equal(1 / (2 * Math.PI * 1000 * 0.00866), m.Lp, 3);
			Assert.Equal(200, m.Rp, 3);
			Assert.Equal(-1.732, m.Q, 3);
			Assert.Equal(-0.577, m.D, 3);
			Assert.Equal(-60, m.Phi, 4);
			Assert.Equal(m.Rs + "+j" + m.Xs, m.Z);
			Assert.Equal(m.Gp + "+j" + m.Bp, m.Y);
		}

		[Fact]
		public void CursorStandsOnNormalizedPoint()
		{
			Graphic g = new Graphic(new Panel());
			g.InitGraph(new float[] { 100, 1, 200, 2, 400, 4 }, 3, 100, 400);
			g.setNorm();
			g.MoveCursor(200);
			// The test expects frequency 200 to land at offset 55, and a frequency past fmax to
			// land at the right edge, Width.
			Assert.Equal(55, g.CursorOffset);
			g.MoveCursor(800);
			Assert.Equal(g.Width, g.CursorOffset);
			// дробные максимумы ложатся на концы осей
			g.InitGraph(new float[] { 1, 0.5f, 2.5f, 2.7f }, 2, 1, 2);
			g.setNorm();
			float[] data = (float[])typeof(Graphic).GetField("Data", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g);
			Assert.Equal(new double[] { g.Width, g.Height }, new double[] { data[2], Math.Round(data[3], 3) });
		}

		[Fact]
		public void WindowMeasuresAndDrawsGraph()
		{
			using (MainForm form = new MainForm())
			{
				Assert.Equal("/dev/ttyUSB725", form.devices.SelectedItem);
				form.Measure();
				Assert.Contains("Rp = 1000 Ом", form.result.Text);
				form.Graph();
				// With the default Fmin of 100, the first point shown is 100 Hz in G6 form.
				Assert.StartsWith("F = 100 Гц", form.cursorValue.Text);
			}
		}
	}
}
