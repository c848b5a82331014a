/*
 * Enables visual styles, then runs the message loop until MainForm closes.
 */
using System;
using System.Windows.Forms;

namespace E7_25
{
	internal static class Program
	{
		/// <summary>
		/// Точка входа программы
		/// </summary>
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new MainForm());
		}
	}
}
