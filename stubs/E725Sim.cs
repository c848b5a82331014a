// Стенд-ин измерителя E7-25, не прибор: отвечает по протоколу DevBase на стандартном вводе/выводе,
// каждый принятый пакет пишет в stderr в hex. Нагрузка - R параллельно C: mono E725Sim.exe [R, Ом] [C, Ф]
using System;
using System.Globalization;
using System.IO;
using System.Numerics;

class E725Sim
{
	static byte flags, mode, speed, diap, n, lin, par;
	static short bias;
	static int freq = 1000, fmax, fmin;
	static double R = 1000, C = 100e-9;

	static void Main(string[] args)
	{
		if (args.Length > 0) R = double.Parse(args[0], CultureInfo.InvariantCulture);
		if (args.Length > 1) C = double.Parse(args[1], CultureInfo.InvariantCulture);
		Stream inp = Console.OpenStandardInput(), outp = Console.OpenStandardOutput();
		byte[] p = new byte[4096];
		int len;
		while ((len = inp.Read(p, 0, p.Length)) > 0)
		{
			Console.Error.WriteLine(BitConverter.ToString(p, 0, len).Replace('-', ' '));
			if (len < 2 || p[0] != 0xAA)
				continue;
			MemoryStream r = new MemoryStream();
			r.WriteByte(0xAA);
			r.WriteByte(p[1]);
			switch (p[1])
			{
				case 0x40: r.Write(new byte[] { (byte)'E', (byte)'7', (byte)'2', (byte)'5', 0 }, 0, 5); break;
				case 0x41: flags |= 1; break;
				case 0x42: flags &= 0xFE; if (len > 2) diap = p[2]; break;
				case 0x43: freq = Int(p, 2); break;
				case 0x44: fmax = Int(p, 2); fmin = Int(p, 6); n = p[10]; lin = p[11]; par = p[12]; break;
				case 0x45: mode = 1; break;
				case 0x46: bias = (short)(p[2] << 8 | p[3]); break;
				case 0x47: flags = mode = speed = diap = n = lin = par = 0; bias = 0; freq = 1000; fmax = fmin = 0; break;
				case 0x48:
					r.Write(new byte[] { flags, mode, speed, diap, (byte)(bias >> 8), (byte)bias }, 0, 6);
					Put(r, BitConverter.GetBytes(freq));
					Put(r, BitConverter.GetBytes((float)Z(freq).Magnitude));
					Put(r, BitConverter.GetBytes((float)Z(freq).Phase));
					break;
				case 0x49:
					Put(r, BitConverter.GetBytes(fmax));
					Put(r, BitConverter.GetBytes(fmin));
					r.WriteByte(n);
					for (int i = 0; i < n; i++)
					{
						double t = n > 1 ? (double)i / (n - 1) : 0;
						double f = lin == 1 ? fmin * Math.Pow((double)fmax / fmin, t) : fmin + (fmax - fmin) * t;
						Put(r, BitConverter.GetBytes((float)f));
						// Rs, Ом, или Cs, пФ
						Put(r, BitConverter.GetBytes((float)(par == 0 ? Z(f).Real : -1e12 / (2 * Math.PI * f * Z(f).Imaginary))));
					}
					break;
				case 0x11: case 0x12: case 0x13: speed = (byte)(p[1] - 0x11); break;
				case 0x14: mode = 2; break;
				case 0x15: mode = 3; break;
				case 0x18: flags |= 2; break;
				case 0x19: flags &= 0xFD; break;
				case 0x1A: flags |= 4; break;
				case 0x1B: flags &= 0xFB; break;
			}
			outp.Write(r.ToArray(), 0, (int)r.Length);
			outp.Flush();
		}
	}

	// Z = R / (1 + jwRC)
	static Complex Z(double f)
	{
		return R / new Complex(1, 2 * Math.PI * f * R * C);
	}

	static int Int(byte[] p, int pos)
	{
		return p[pos] << 24 | p[pos + 1] << 16 | p[pos + 2] << 8 | p[pos + 3];
	}

	// старший байт первым
	static void Put(MemoryStream r, byte[] b)
	{
		Array.Reverse(b);
		r.Write(b, 0, b.Length);
	}
}
