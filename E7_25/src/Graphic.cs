using System;
using System.Drawing;
using System.Windows.Forms;
using System.Media;
using System.Drawing.Drawing2D;

using E725dll;
namespace E7_25
{
	internal class Graphic
	{
		private float[] Data = new float[200];
		private Graphics gr;
		private Panel Pan;
		private Pen BlackPen;
		
		//координаты оси
		public int PosX = 15, PosY=110;
		//размер оси
		public int Width=110, Height=50;
		//масштаб графика
		public  float Scale=2;
		//Количество точек для отображения
		private int NumPoint;
		//Частоты
		private long Fmin,Fmax;
		//Максимальное значение по X
		private float MaxX;
		//Флаг прорисовки
		private bool EnableDraw;
		//Смещение указателя
		public float CursorOffset;
			
		public Graphic(Panel WorkPanel)
		{
			BlackPen = new Pen(Color.Black, 1);
			Pan = WorkPanel;
			gr = Pan.CreateGraphics();
		}
		//Задание данных и инициализация
		public void InitGraph(float[] data,int numPoint, long fmin, long fmax)
		{		
			NumPoint = numPoint;
			Fmin = fmin;
			Fmax = fmax;
			
			// Data holds 200 floats as X,Y pairs, so numPoint above 100 overruns it.
			for(int i=0;i<2*NumPoint;++i) Data[i]=data[i];
				
			MaxX = 0;
			EnableDraw = true;
		}
		//Отрисовка графика
		public void DrawGraph()
		{
			string fmin="", fmax="";
		
			if (EnableDraw)
			{
				//очистка экрана
				gr.Clear(Pan.BackColor);
				//разметка осей
				gr.DrawLine(BlackPen, PosX, PosY, (int)(PosX + Width * Scale), PosY);//ox
				gr.DrawLine(BlackPen, PosX, PosY, PosX, (int)(PosY - Height * Scale));//oy
			
				// With NumPoint 0 this still draws a dot from whatever Data holds.
				if (NumPoint < 2) gr.DrawEllipse(BlackPen, (int)(Data[0] * Scale) + PosX, PosY-(int)(Data[1] * Scale), 1,1);//рисование точки, если она одна 
				//рисование графика
			
				if (NumPoint >= 2) {
					for (int i = 0; i < (NumPoint-1); i ++) {
						gr.DrawLine(BlackPen, (int)(Data[2*i] * Scale) + PosX, PosY - (int)(Data[2*i+1] * Scale),
							PosX + (int)(Data[2*i+2] * Scale),PosY-(int)(Data[2*i+3] * Scale));//линия
					}
				}
				//рисование указателя
				BlackPen.DashStyle=DashStyle.Dash;
				gr.DrawLine(BlackPen, PosX+(int)(CursorOffset*Scale), PosY,PosX+(int)(CursorOffset*Scale), (int)(PosY-Height*Scale));
				BlackPen.DashStyle=DashStyle.Solid;
			
				//разметка графика
				Font serifFont = new Font  ("Times New Roman" , 6 + Scale);
				SolidBrush fontBrush = new SolidBrush(Color.Black);
			
				// Labels use M from 1e6 and K from 1e3; 2500000 prints as 2.5M.
				if (Fmin >= 1e6)
				{
					fmin = ((float)Fmin / 1e6).ToString()+"M";
				}
				if (Fmin < 1e6 && Fmin >= 1e3)
				{
					fmin = ((float)Fmin / 1e3).ToString()+"K";
				}
				if (Fmin < 1e3)
				{
					fmin = Fmin.ToString();
				}
				
				if (Fmax >= 1e6)
				{
					fmax = ((float)Fmax / 1e6).ToString()+"M";
				}
				if (Fmax < 1e6 && Fmax >= 1e3)
				{
					fmax = ((float)Fmax / 1e3).ToString()+"K";
				}
				if (Fmax < 1e3)
				{
					fmax = Fmax.ToString();
				}

				// Each label is shifted left about 3 pixels per character.
				gr.DrawString(fmin, serifFont, fontBrush, PosX-3-fmin.Length*3,PosY+3); 
				gr.DrawString(fmax, serifFont, fontBrush, (int)(PosX+Width*Scale-6-fmax.Length*3), PosY+3);
				serifFont.Dispose();
				fontBrush.Dispose();
			}
		}
		//обработка указателя
		public void MoveCursor(float offset)
		{
			CursorOffset = offset;
			// MaxX is nonzero only after setNorm, so the raw cursor position is scaled as setNorm
			// scales X (X * Width / MaxX) to match the normalized axis; Width clamps it afterwards.
			if (MaxX > 1) CursorOffset = CursorOffset * Width / MaxX;
			if (CursorOffset < 0) CursorOffset = 0;
			if (CursorOffset >= Width) CursorOffset = Width;
			this.DrawGraph();
		}		
		public void setNorm()
		{
			float Dmax = 0;	

			if (EnableDraw)
			{
				for (int i = 0; i < NumPoint; i++)
				{
					// MaxX is never reset here and is only zeroed by InitGraph, so a second call
					// keeps the old maximum.
					if (System.Math.Abs(Data[2*i]) >= MaxX) MaxX = System.Math.Abs(Data[2*i]);
					// Data[2*(i+1)-1] is Data[2*i+1], the Y value of point i; X and Y are stored
					// interleaved.
					if (System.Math.Abs(Data[2*(i+1)-1]) >= Dmax) Dmax = System.Math.Abs(Data[2*(i+1)-1]);
				}
				//Нормировка
				for (int i = 0; i < NumPoint; i++)
				{	
					// Scaling maps the largest X to Width; with Width 110 and MaxX 220, an X of
					// 110 becomes 55 before Scale is applied in DrawGraph.
					if (MaxX > 1) Data[2*i] = Data[2*i] * Width / MaxX;
					if (Dmax > 1) Data[2*(i+1)-1] =  Data[2*(i+1)-1] * Height / Dmax;
				}
			}
		}
	}
}
