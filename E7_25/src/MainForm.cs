/*
 * Window that drives one DevBase connection to the meter. The constructor builds docked rows of
 * controls, and every device button goes through Run, which catches failures, writes the outcome
 * to the status bar and resyncs the delay spinner. Measure expands one full result through
 * Math_E7_25 into the text box. Graph keeps a sweep's frequency/value pairs in graphData and hands
 * them to Graphic, and the trackbar then walks those pairs through MoveCursor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using E725dll;
namespace E7_25
{
	/// <summary>
	/// Главное окно: поиск приборов, измерение, настройки, команды, клавиши и график
	/// </summary>
	internal class MainForm : Form
	{
		/// <summary>
		/// The only DevBase instance. Its CurrentDev reads as the string "null" when no meter is
		/// selected or the meter stops answering, and both Run and Measure test for that string.
		/// </summary>
		private DevBase dev = new DevBase();
		private Graphic graphic;
		//данные графика (частота, значение) и подпись значения
		private float[] graphData;
		private string graphPar;

		internal ComboBox devices = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
		internal Label status = new Label { Height = 24, BorderStyle = BorderStyle.Fixed3D, TextAlign = ContentAlignment.MiddleLeft };
		internal TextBox result = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Width = 340 };
		internal TrackBar cursor = new TrackBar { Maximum = 0 };
		internal Label cursorValue = new Label { Height = 24 };
		private Panel panel = new Panel { BackColor = Color.White };
		private ComboBox par = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 50 };
		private NumericUpDown delay, fmin, fmax, points;
		private CheckBox log;

		public MainForm()
		{
			Text = "Измеритель иммитанса E7-25";
			ClientSize = new Size(1000, 700);
			Add(status, DockStyle.Bottom);

			FlowLayoutPanel row = Row();
			Btn(row, "Сканировать", Scan);
			row.Controls.Add(devices);
			devices.SelectedIndexChanged += (s, e) => dev.CurrentDev = (string)devices.SelectedItem;
			Check(row, "Автообнаружение", on => dev.AutoDetection = on);
			// Starts from the timeout DevBase already holds. Run copies it back after each
			// command, so the spinner follows any change DevBase makes.
			delay = Num(row, "Задержка, мс", 0, 10000, dev.WriteReadTimeOut);
			delay.ValueChanged += (s, e) => dev.WriteReadTimeOut = (int)delay.Value;

			row = Row();
			NumericUpDown freq = Num(row, "Частота, Гц", 1, int.MaxValue, 1000);
			Btn(row, "Задать", () => Run("Частота задана", () => dev.SetFREQ((int)freq.Value)));
			NumericUpDown bias = Num(row, "Смещение, В", -100, 100, 0);
			bias.DecimalPlaces = 1;
			bias.Increment = 0.1M;
			Btn(row, "Задать", () => Run("Смещение задано", () => dev.SetBias((float)bias.Value)));
			NumericUpDown limit = Num(row, "Предел", 0, 255, 0);
			Btn(row, "Задать", () => Run("Предел задан", () => dev.SetLimit((byte)limit.Value)));
			Check(row, "Автопредел", on => Run("Автопредел", () => dev.SetAVP(on)));
			Btn(row, "Режим измерения", () => Run("Режим измерения", dev.SetMeasureI));
			Btn(row, "Сброс", () => Run("Сброс", dev.SetDefault));
			Btn(row, "Измерить", Measure);

			//команды без параметров и клавиши прибора
			row = Row();
			// Each foreach pass gets its own c, so each button's lambda sends its own command.
			foreach (DevBase.ExecCommands c in Enum.GetValues(typeof(DevBase.ExecCommands)))
				Btn(row, c.ToString(), () => Run(c.ToString(), () => dev.ExecCommand(c)));
			row = Row();
			foreach (DevBase.KeyCodes k in Enum.GetValues(typeof(DevBase.KeyCodes)))
				Btn(row, k.ToString(), () => Run(k.ToString(), () => dev.PushKey(k)));

			row = Row();
			fmin = Num(row, "Fmin, Гц", 1, int.MaxValue, 100);
			fmax = Num(row, "Fmax, Гц", 1, int.MaxValue, 100000);
			points = Num(row, "Точек", 1, 100, 50);
			log = Check(row, "Лог. шкала", on => { });
			par.Items.AddRange(new object[] { "R", "C" });
			par.SelectedIndex = 0;
			row.Controls.Add(par);
			Btn(row, "График", Graph);

			Add(result, DockStyle.Left);
			Add(cursorValue, DockStyle.Bottom);
			Add(cursor, DockStyle.Bottom);
			cursor.ValueChanged += (s, e) => MoveCursor();
			Add(panel, DockStyle.Fill);
			PerformLayout();
			graphic = new Graphic(panel) { Scale = 4, PosY = 215 };
			panel.Paint += (s, e) => graphic.DrawGraph();

			dev.NewUnknownDeviceDetected += Notify;
			dev.DeviceDisconnected += Notify;
			Scan();
		}

		//Сканирование и список приборов
		internal void Scan()
		{
			// The list is cleared first, so repeated scans leave no duplicates and a failed scan
			// leaves it empty.
			devices.Items.Clear();
			if (dev.ScanDev())
			{
				devices.Items.AddRange(dev.getDevList.ToArray());
				devices.SelectedItem = dev.CurrentDev;
				status.Text = "Найдено приборов: " + devices.Items.Count;
			}
			else
				status.Text = "Приборы не найдены";
		}

		//Измерение и расчёт параметров
		internal void Measure()
		{
			Run("Измерение", () =>
			{
				dev.GetFullResult();
				// No meter answered, so the text box keeps its previous contents and Run reports
				// the missing answer.
				if (dev.CurrentDev == "null")
					return;
				// Built from |Z|, phase and frequency. For example, 100 Ом at π/3 rad gives Rs =
				// 50 and Xs ≈ 86.6 Ом, as ProgramTests checks.
				Math_E7_25 m = new Math_E7_25(dev.mZ, dev.Fi, dev.Freq);
				result.Text = string.Format("F = {0} Гц\r\nBias = {1} В\r\nФлаги = {2}\r\nРежим = {3}\r\nСкорость = {4}\r\nПредел = {5}\r\n" +
					"|Z| = {6:G5} Ом\r\nФаза = {7:G5} рад\r\n\r\nZ = {8} Ом\r\nRs = {9:G5} Ом\r\nXs = {10:G5} Ом\r\nY = {11} См\r\n" +
					"Gp = {12:G5} См\r\nBp = {13:G5} См\r\n|Y| = {14:G5} См\r\nCs = {15:G5} Ф\r\nCp = {16:G5} Ф\r\nLs = {17:G5} Гн\r\n" +
					"Lp = {18:G5} Гн\r\nRp = {19:G5} Ом\r\nQ = {20:G5}\r\nD = {21:G5}\r\nФаза = {22:G5}°",
					dev.Freq, dev.Bias, dev.Flags, dev.Mode, dev.Speed, dev.Diap, dev.mZ, dev.Fi, m.Z, m.Rs, m.Xs, m.Y,
					m.Gp, m.Bp, m.ModulY, m.Cs, m.Cp, m.Ls, m.Lp, m.Rp, m.Q, m.D, m.Phi);
			});
		}

		//Снятие и отрисовка графика
		internal void Graph()
		{
			Run("График", () =>
			{
				int n = (int)points.Value;
				// DevBase takes fmax before fmin. The log box becomes flag 1 or 0, and n fits a
				// byte because points stops at 100.
				dev.InitGraph((int)fmax.Value, (int)fmin.Value, (byte)n, (byte)(log.Checked ? 1 : 0), (byte)par.SelectedIndex);
				graphData = dev.GetGraphResult();
				graphPar = par.SelectedIndex == 0 ? "R, Ом" : "C, пФ";
				graphic.InitGraph(graphData, n, (long)fmin.Value, (long)fmax.Value);
				graphic.setNorm();
				// Keeps the cursor at indices 0..n-1, so 2i+1 stays inside the n returned pairs.
				// Assigning 0 to a Value that is already 0 raises no ValueChanged, which is why
				// the else branch calls MoveCursor itself.
				cursor.Maximum = n - 1;
				//указатель на первую точку, MoveCursor рисует график
				if (cursor.Value > 0)
					cursor.Value = 0;
				else
					MoveCursor();
			});
		}

		//Указатель на выбранную точку графика
		private void MoveCursor()
		{
			if (graphData == null)
				return;
			int i = cursor.Value;
			// The pairs are interleaved: point i has its frequency at 2i and its value at 2i+1, so
			// i = 2 reads indices 4 and 5.
			graphic.MoveCursor(graphData[2 * i]);
			cursorValue.Text = string.Format("F = {0:G6} Гц, {1} = {2:G5}", graphData[2 * i], graphPar, graphData[2 * i + 1]);
		}

		//Выполнение команды прибора, без ответа - сообщение в строке состояния
		private void Run(string done, Action command)
		{
			try
			{
				command();
				// Success is judged by CurrentDev, not only by the absence of an exception. If
				// DevBase leaves it as "null", the status bar shows the same message as for a
				// thrown error.
				status.Text = dev.CurrentDev == "null" ? "Нет ответа прибора" : done + ": " + dev.CurrentDev;
			}
			catch
			{
				status.Text = "Нет ответа прибора";
			}
			// Runs on success and failure alike. Setting Value raises ValueChanged, which writes
			// the same timeout back to DevBase.
			delay.Value = dev.WriteReadTimeOut;
		}

		//Сообщения автообнаружения приходят из фонового потока
		private void Notify(string message)
		{
			BeginInvoke((Action)(() => status.Text = message));
		}

		//Элементы добавляются сверху вниз в порядке вызова
		private T Add<T>(T c, DockStyle dock) where T : Control
		{
			c.Dock = dock;
			Controls.Add(c);
			// WinForms docks controls from the back of the z-order forward, so each new control
			// brought to the front takes the space the earlier ones left. Status, added first,
			// sits at the very bottom, with cursorValue and then cursor above it; the rows stack
			// downward, and the Fill panel gets the rest.
			c.BringToFront();
			return c;
		}

		private FlowLayoutPanel Row()
		{
			return Add(new FlowLayoutPanel { AutoSize = true }, DockStyle.Top);
		}

		private void Btn(Control row, string text, Action click)
		{
			Button b = new Button { Text = text, AutoSize = true };
			b.Click += (s, e) => click();
			row.Controls.Add(b);
		}

		private CheckBox Check(Control row, string text, Action<bool> changed)
		{
			CheckBox c = new CheckBox { Text = text, AutoSize = true };
			c.CheckedChanged += (s, e) => changed(c.Checked);
			row.Controls.Add(c);
			return c;
		}

		private NumericUpDown Num(Control row, string caption, decimal min, decimal max, decimal value)
		{
			row.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
			// The object initializer assigns in written order, so Minimum and Maximum are set
			// before Value. With Value first, 100000 would exceed the default Maximum of 100 and
			// throw.
			NumericUpDown n = new NumericUpDown { Minimum = min, Maximum = max, Value = value, Width = 90 };
			row.Controls.Add(n);
			return n;
		}
	}
}
