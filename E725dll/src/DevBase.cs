using System;
using System.Collections;
using System.Threading;
using System.IO.Ports;

namespace E725dll
{
	public delegate void DeviceEventHandler(string message);

	/// <summary>
	/// Описание интерфейса с устройством
	/// </summary>
	public class DevBase
	{
		#region Enumerations

		/// <summary>
		/// Команды системы
		/// </summary>
		private enum Commands : byte
		{
			/// <summary>
			/// Codes after getDevName count up by one from 0x40, so inserting or reordering members
			/// shifts every code sent to the meter.
			/// </summary>
			getDevName = 0x40,
			setAvpON = 0x41,
			setAvpOFF,
			setFREQ,
			initGraph,
			setMeasureI,
			setBias,
			reset,
			getFullResult,
			getGraphResult
		}
		/// <summary>
		/// Команды, которым не нужны параметры, кроме кода команды 
		/// </summary>
		public enum ExecCommands : byte
		{
			setMeasureSpeedQUICK = 0x11,
			setMeasureSpeedNORMAL,
			setMeasureSpeedAVERAGE10,
			startMeasureAUTO,
			startMeasureMANUAL,
			/// <summary>
			/// Values 0x16 and 0x17 are skipped here; the explicit 0x18 keeps the later codes
			/// fixed.
			/// </summary>
			setReplaceShemPARALLEL = 0x18,
			setReplaceShemSERIAL,
			setAutoChooseParamON,
			setAutoChooseParamOFF
		}

		/// <summary>
		/// Виртуальные клавиши
		/// </summary>
		public enum KeyCodes : byte
		{
			TOP = 0x01,
			BOT = 0x0D,
			LEFT = 0x06,
			RIGHT = 0x09,
			LCR = 0x02,
			ENTER = 0x05,
			SHIFT = 0x07,
			LEVEL = 0x08,
			MODE = 0x0A,
			ZERO = 0x0B,
			FREQ = 0x0C,
			MENU = 0x0E,
			RANGE = 0x10
		}
		#endregion
		#region Private Variables
		private byte _flags,
		_mode,
		_speed,
		_diap;
		private float _bias,
			_mz,
			_fi;
		private int _freq;

		/// <summary>
		/// ScanDev accepts a port only when the reply string equals this value exactly, including
		/// the trailing NUL character.
		/// </summary>
		private const string DEV_NAME = "?@E725\x00";
		private int TimeSleep = 50;
		private string sRBuf;

		private SerialPort CurrentDevice = new SerialPort("null", 9600);
		ArrayList Ports = new ArrayList();
		ArrayList DevList = new ArrayList();
		private bool isAnyDevices;

		// переменные для автообнаружения
		private Thread backgroundThread;
		private string[] ports = new string[0];
		private bool AutoDetectRun;
		#endregion
		#region Properties
		public byte Flags
		{
			get { return _flags; }
		}

		public byte Mode
		{
			get { return _mode; }
		}

		public byte Speed
		{
			get { return _speed; }
		}

		public byte Diap
		{
			get { return _diap; }
		}
		public float Bias
		{
			get { return _bias; }
		}
		public int Freq
		{
			get { return _freq; }
		}
		public float mZ
		{
			get { return _mz; }
		}
		public float Fi
		{
			get { return _fi; }
		}
		/// <summary>
		/// Обращение к списку устройств
		/// </summary>
		public ArrayList getDevList
		{
			get { return DevList; }
		}
		/// <summary>
		/// Задержка в мс при отправки команды и чтении входным буфером
		/// </summary>
		public int WriteReadTimeOut
		{
			get { return TimeSleep; }
			set { TimeSleep = value; }
		}
		/// <summary>
		/// Обращение к текущему активному устройству
		/// </summary>
		public string CurrentDev
		{
			get
			{
				if (CurrentDevice.PortName != "null")
					return CurrentDevice.PortName;
				else
					return "null";
			}
			// A name is accepted only if it is in DevList; any other value leaves the current port
			// unchanged. With no devices found, the port is always reset to "null".
			set
			{
				if (isAnyDevices)
				{
					foreach (string s in DevList)
						if (s.Equals(value))
							CurrentDevice.PortName = value;
				}
				else
					CurrentDevice.PortName = "null";
			}
		}
		#endregion
		#region User Handlers
		public event DeviceEventHandler NewUnknownDeviceDetected;

		public event DeviceEventHandler DeviceDisconnected;
		#endregion
		#region Functions
		/// <summary>
		/// Сканирование устройств
		/// </summary>
		public bool ScanDev()
		{
			isAnyDevices = false;
			ports = SerialPort.GetPortNames();
			CurrentDevice = new SerialPort("null", 9600);
			Ports.Clear();
			DevList.Clear();
			string name;
			foreach (string port in ports)
			{
				try
				{
					CurrentDevice.PortName = port;
					name = GetDevName();
					if (name == DEV_NAME)
					{
						Ports.Add(CurrentDevice);
						DevList.Add(CurrentDevice.PortName);
						isAnyDevices = true;
					}
				}
				catch
				{
					if (CurrentDevice.IsOpen)
						CurrentDevice.Close();
				}
			}
			if (Ports.Count > 0)
				CurrentDevice.PortName = (string)DevList[0]; /*При сканировании по умолчанию выбирается первое порт*/
			else
				CurrentDevice.PortName = "null";
			
			return isAnyDevices;
		}

		/// <summary>
		/// Функция запроса имени устройства
		/// </summary>
		public string GetDevName()
		{
			sRBuf = null;
			try
			{
				Exec(Commands.getDevName);
				ReadD();
			}
			catch
			{
			}
			// The value is whatever this read left in sRBuf. That is ".." when the port had no
			// bytes waiting, and null if the read threw.
			return sRBuf; //возвращает имя устройства, при ошибке - null
		}

		/// <summary>
		/// Функция нажатия на физическую клавишу прибора
		/// </summary>
		public void PushKey(KeyCodes KeyCode)
		{
			if (isAnyDevices)
			{
				byte[] WBuf = new byte[2];
				// Every packet starts with 0xAA, followed by a command or key code.
				WBuf[0] = 0xAA;	//  код отправки
				WBuf[1] = (byte)(KeyCode); // внесение кода клавиши в пакет
				Exec(WBuf);
				ReadD();
			}
		}
		/// <summary>
		/// Установка авточастоты - true = ON, false = OFF
		/// </summary>
		/// <param name="flag"></param>
		public void SetAVP(bool flag)
		{
			if (isAnyDevices)
			{
				if (flag == true)
				{
					Exec(Commands.setAvpON);
					ReadD();
				}
				else
				{
					Exec(Commands.setAvpOFF);
					ReadD();
				}
			}
		}

		/// <summary>
		/// Установка величины частоты F
		/// </summary>
		/// <param name="F"></param>
		public void SetFREQ(int F)
		{
			byte[] tmp = null;
			byte[] WBuf = new byte[6];
			short j = 3;

			// The device expects the frequency most significant byte first. On a little-endian
			// host the bytes are reversed, so F = 1000 is sent as 00 00 03 E8.
			tmp = BitConverter.GetBytes(F);

			WBuf[0] = 0xAA;
			WBuf[1] = (byte)Commands.setFREQ;

			for (int i = 2; i < WBuf.Length; i++)
			{
				WBuf[i] = tmp[j--];
			}
			Exec(WBuf);
			ReadD();
		}

		/// <summary>
		/// Инициализация сканирования графика (Установка параметров для сканирования графика)
		/// </summary>
		/// <param name="Fmax">Конечная частота</param>
		/// <param name="Fmin">Начальная частота</param>
		/// <param name="N">Количество точек</param>
		/// <param name="lin">Тип шкалы 0(линейная)|1(логарифмическая)</param>
		/// <param name="Par">Вывод параметра R|C(Par=0;R,Par=1;C)</param>
		public void InitGraph(int Fmax, int Fmin, byte N, byte lin, byte Par)
		{
			// Layout: [0]=0xAA, [1]=0x44, [2..5]=Fmax and [6..9]=Fmin as big-endian ints, [10]=N,
			// [11]=lin, [12]=Par.
			byte[] WBuf = new byte[13];

			WBuf[0] = 0xAA;
			WBuf[1] = (byte)Commands.initGraph;
			ConvertToDevBytes(Fmax, ref WBuf, 2);
			ConvertToDevBytes(Fmin, ref WBuf, 6);
			ConvertToDevBytes(N, ref WBuf, 10);
			ConvertToDevBytes(lin, ref WBuf, 11);
			ConvertToDevBytes(Par, ref WBuf, 12);

			Exec(WBuf);
			ReadD();
		}
		/// <summary>
		/// Функция установки прибора в режим измерения
		/// </summary>
		public void SetMeasureI()
		{
			Exec(Commands.setMeasureI);
			ReadD();
		}

		/// <summary>
		/// Функция установки уровня DC BIAS, Bias принимается в Вольтах 
		/// </summary>
		public void SetBias(float Bias)
		{
			byte[] WBuf = new byte[4];
			byte[] tmp = null;
			WBuf[0] = 0xAA;
			WBuf[1] = (byte)Commands.setBias;

			// Bias is sent in tenths of a volt as a big-endian short. For example, 1.5 V becomes
			// 15, sent as 00 0F. The cast truncates toward zero and drops finer steps.
			float biasF = Bias * 10;
			tmp = BitConverter.GetBytes((short)biasF);
			WBuf[2] = tmp[1];
			WBuf[3] = tmp[0];

			Exec(WBuf);
			ReadD();
		}

		/// <summary>
		/// Установка прибора в режим по умолчанию
		/// </summary>
		public void SetDefault()
		{
			Exec(Commands.reset);
			ReadD();
		}

		/// <summary>
		/// Установка предела измерения тока
		/// </summary>
		/// <param name="Limit"></param>
		public void SetLimit(byte Limit)
		{
			byte[] WBuf = new byte[3];
			WBuf[0] = 0xAA;
			WBuf[1] = (byte)Commands.setAvpOFF;
			WBuf[2] = Limit;

			Exec(WBuf);
			ReadD();
		}

		/// <summary>
		/// Запросить состояние системы. Результат помещается в свойства (поля).
		/// </summary>
		public void GetFullResult()
		{
			try
			{
				byte[] RBuf = null;
				byte[] tmp = new byte[4];
				byte[] bias = new byte[2];

				/* Опрашиваем с задержкой*/
 				TimeSleep = 700;
				Exec(Commands.getFullResult);
				TimeSleep = 500;
				ReadD(ref RBuf);
				// A reply shorter than 20 bytes leaves every property at its previous value. A
				// null reply throws here and is swallowed by the catch; ReadD has set the port name
				// to "null".
				if (RBuf.Length < 20)
					return;
				// Reply layout: [2] flags, [3] mode, [4] speed, [5] range, [6..7] bias in tenths
				// of a volt, [8..11] frequency as an int, [12..15] and [16..19] floats. All
				// multibyte values are big-endian and are reversed before BitConverter.
				_flags = RBuf[2];
				_mode = RBuf[3];
				_speed = RBuf[4];
				_diap = RBuf[5];

				bias[0] = RBuf[7];
				bias[1] = RBuf[6];

				_bias = BitConverter.ToInt16(bias, 0) / 10f;

				tmp[0] = RBuf[11];
				tmp[1] = RBuf[10];
				tmp[2] = RBuf[9];
				tmp[3] = RBuf[8];
				_freq = BitConverter.ToInt32(tmp, 0);

				tmp[0] = RBuf[15];
				tmp[1] = RBuf[14];
				tmp[2] = RBuf[13];
				tmp[3] = RBuf[12];
				_mz = BitConverter.ToSingle(tmp, 0);

				tmp[0] = RBuf[19];
				tmp[1] = RBuf[18];
				tmp[2] = RBuf[17];
				tmp[3] = RBuf[16];
				_fi = BitConverter.ToSingle(tmp, 0);
			}
			catch
			{
			}
		}
		/// <summary>
		/// Функция выполнения команд которым не нужны параметры
		/// </summary>
		/// <param name="ec"></param>
		public void ExecCommand(ExecCommands ec)
		{
			Exec(ec);
			ReadD();
		}

		/// <summary>
		/// Запросить график. 
		/// </summary>
		public float[] GetGraphResult()
		{
			byte[] RBuf = null;
			byte[] tmp = new byte[4];
			float[] res = new float[200];
			// The sweep data takes the longest to arrive. TimeSleep goes back to 50 afterwards,
			// whatever it was before the call.
			TimeSleep = 1500;
			Exec(Commands.getGraphResult);
			ReadD(ref RBuf);
			this.TimeSleep = 50;
			int k = 0;
			int c = 0;
			// Graph values start at byte 11, with 4 big-endian bytes each. The result always has
			// 200 entries: only whole values up to 200 are read, and any entries not filled by the
			// reply, or all of them on an empty reply, stay 0.
			for (int i = 11; RBuf != null && i + 4 <= RBuf.Length && c < res.Length; i += 4)
			{
				k = i + 4;
				for (int j = 0; j < 4; j++)
					tmp[j] = RBuf[--k];
				res[c++] = BitConverter.ToSingle(tmp, 0);
			}

			return res;
		}
		/// <summary>
		/// Функция для автообнаружения устройств
		/// </summary>
		private void AutoDetect()
		{
			// The loop polls once a second and only compares port counts. A removal and an
			// addition inside the same second go unnoticed.
			while (AutoDetectRun)
			{
				Thread.Sleep(1000);
				if (ports.Length < SerialPort.GetPortNames().Length)
				{
					ports = SerialPort.GetPortNames();//обновление списка портов						
					#region New Device Detect Event
					if (NewUnknownDeviceDetected != null)
						NewUnknownDeviceDetected("В системе обнаружены новые устройства. Рекомендуется провести сканирование.");
					#endregion
				}
				if (ports.Length > SerialPort.GetPortNames().Length)
				{
					string DisconnectedDevices = "";
					string current = "";
					ports = SerialPort.GetPortNames();
					try
					{
						foreach (string dev in DevList.ToArray())
						{
							current = dev;
							foreach (string port in SerialPort.GetPortNames())
							{
								if (dev == port)
								{
									current = "";
									break;
								}
							}
							// current holds dev if its port is gone, or "" if it is still present;
							// each gone device is removed and listed.
							DevList.Remove(current);
							if (current != "")
								DisconnectedDevices += current + "; ";
						}
					}
					catch
					{
					}
					DisconnectedDevices = DisconnectedDevices.TrimEnd(';', ' ') + ".";
					if(DisconnectedDevices!=".")
					#region Device Disconnect Event
					if (DeviceDisconnected != null)
						DeviceDisconnected("Были отключены устройства от следующих портов: "+DisconnectedDevices);
					#endregion

				}
			}
		}
		/// <summary>
		/// Включение и выключние функции автообнаружения и обработки событий
		/// </summary>
		public bool AutoDetection
		{
			set
			{
				if (value)
				{
					// Each enable starts a new background thread. It is marked IsBackground so it
					// cannot keep the process alive.
					backgroundThread = new Thread(new ThreadStart(this.AutoDetect));
					backgroundThread.Priority = ThreadPriority.Lowest;
					backgroundThread.IsBackground = true;
					AutoDetectRun = true;
					backgroundThread.Start();
				}
				else
				if (AutoDetectRun)
				{
					AutoDetectRun = false;
					backgroundThread.Abort();
					backgroundThread.Join();
				}
			}
		}
		/// <summary>
		/// Перевод данных в массив байт для прибора
		/// </summary>
		private void ConvertToDevBytes(int Par, ref byte[] WBuf, int pos)
		{
			byte[] tmp = null;
			tmp = BitConverter.GetBytes(Par);
			// Writes the four bytes of Par most significant first into WBuf[pos..pos+3]. The
			// caller must leave room for them.
			int j = tmp.Length;
			for (int i = pos; i < pos + 4; i++)
			{
				WBuf[i] = tmp[--j];
			}
		}
		/// <summary>
		/// Перевод параметра из байта в массив байт для прибора
		/// </summary>
		private void ConvertToDevBytes(byte Par, ref byte[] WBuf, int pos)
		{
			WBuf[pos] = Par;
		}
		/// <summary>
		/// Функция чтения из буфера COM, Результат в буфер sRBuf
		/// </summary>
		private void ReadD()
		{
			try
			{
				if (CurrentDevice != null)
				{
					char[] tmp = new char[CurrentDevice.BytesToRead];

					if (CurrentDevice.BytesToRead == 0)
					{
						sRBuf = "..";
						CurrentDevice.Close();
						CurrentDevice.PortName = "null";
						return;
					}

					try
					{
						CurrentDevice.Read(tmp, 0, tmp.Length);
						sRBuf = new string(tmp);
						// The delay runs after the read. The bytes read are only those that
						// arrived within the wait inside Exec.
						Thread.Sleep(TimeSleep);
						CurrentDevice.Close();
					}
					catch
					{
						CurrentDevice.Close();
					}
				}
			}
			catch
			{
				CurrentDevice.PortName = "null";
			}
		}
		/// <summary>
		/// Функция чтения из буфера COM, Результат в буфер RBuf
		/// </summary>
		private void ReadD(ref byte[] RBuf)
		{
			if (CurrentDevice != null)
			{
				byte[] tmp = new byte[CurrentDevice.BytesToRead];

				if (CurrentDevice.BytesToRead == 0)
				{
					// An empty buffer gives RBuf = null and, as in ReadD(), the port name "null".
					sRBuf = "..Input Buffer is Empty";
					RBuf = null;
					CurrentDevice.Close();
					CurrentDevice.PortName = "null";
					return;
				}

				try
				{
					CurrentDevice.Read(tmp, 0, tmp.Length);
					RBuf = tmp;
					Thread.Sleep(TimeSleep);
					CurrentDevice.Close();
				}
				catch
				{
					CurrentDevice.Close();
					CurrentDevice.PortName = "null";
				}
			}
		}
		/// <summary>
		/// Функция чтения из буфера COM, Результат в буфер RBuf
		/// </summary>
		private void ReadD(ref char[] RBuf)
		{
			if (CurrentDevice != null)
			{
				char[] tmp = new char[CurrentDevice.BytesToRead];

				if (CurrentDevice.BytesToRead == 0)
				{
					sRBuf = "..Input Buffer is Empty";
					RBuf = null;
					CurrentDevice.Close();
					CurrentDevice.PortName = "null";
					return;
				}

				try
				{
					CurrentDevice.Read(tmp, 0, tmp.Length);
					sRBuf = new string(tmp);
					RBuf = tmp;
					Thread.Sleep(TimeSleep);
					CurrentDevice.Close();
				}
				catch
				{
					CurrentDevice.Close();
					CurrentDevice.PortName = "null";
				}
			}
		}
		/// <summary>
		/// Функция для выполнения команд
		/// </summary>
		/// <param name="cmd"></param>
		private void Exec(Commands cmd)
		{
			// On any open or write failure the port name becomes "null", so later commands go to
			// no device. The delay runs even when the write failed.
			byte[] WBuf = new byte[2];

			WBuf[0] = 0xAA;
			WBuf[1] = (byte)(cmd);

			if (CurrentDevice != null)
			{
				try
				{
					if (!CurrentDevice.IsOpen)
						CurrentDevice.Open();
					
					CurrentDevice.Write(WBuf, 0, WBuf.Length);
				}
				catch
				{
					CurrentDevice.PortName = "null";
				}
				Thread.Sleep(TimeSleep);
			}
		}

		/// <summary>
		/// Функция для выполнения команд которым не нужны параметры
		/// </summary>
		/// <param name="cmd"></param>
		private void Exec(ExecCommands cmd)
		{
			byte[] WBuf = new byte[2];

			WBuf[0] = 0xAA;
			WBuf[1] = (byte)(cmd);
			if (CurrentDevice != null)
			{
				try
				{
					if (!CurrentDevice.IsOpen)
						CurrentDevice.Open();
					
					CurrentDevice.Write(WBuf, 0, WBuf.Length);
				}
				catch
				{
					CurrentDevice.PortName = "null";
				}
				Thread.Sleep(TimeSleep);
			}
		}

		/// <summary>
		/// Функция для выполнения команд с параметрами
		/// </summary>
		/// <param name="Params"></param>
		private void Exec(byte[] Params)
		{
			if (CurrentDevice != null)
			{
				try
				{
					if (!CurrentDevice.IsOpen)
						CurrentDevice.Open();
					
					CurrentDevice.Write(Params, 0, Params.Length);
				}
				catch
				{
					CurrentDevice.PortName = "null";
				}
				Thread.Sleep(TimeSleep);
			}
		}

		#endregion
	}
}
