/*
 * Converts an impedance, given as modulus, phase angle in radians and working frequency, into
 * series and parallel equivalent-circuit values. Rs and Xs are derived from the modulus and angle,
 * and every other result is computed from them on each read. Nothing is cached, so the setters for
 * ModulZ, F and Phi update all results.
 */
using System;
using System.Windows.Forms;
using E725dll;


namespace E7_25
{
    public class Math_E7_25
    {
       private double ModulZ_;
       private double Phi_;
       private int F_;
       /// <summary>
       /// The float arguments are widened to double, and phi is kept in radians.
       /// </summary>
       public Math_E7_25(float modulZ,float phi,int f)
       {
           ModulZ_ = modulZ;
           Phi_ = phi;
           F_ = f;
       }

        //Активное сопротивление на последовательной схеме замещения
        public Double Rs
        {
            get
            {
                // Teta is converted back to radians, so this is ModulZ·cos(phi); e.g. ModulZ=10
                // and phi≈0.5236 give Teta 30°, Rs≈8.66 and Xs=5.
                return ModulZ * Math.Cos(Teta * Math.PI/180);
            }
        }

        //Реактивное сопротивление на последовательной схеме замещения
        public Double Xs
        {
            get
            {
                return ModulZ * Math.Sin(Teta * Math.PI / 180);
            }
        }

        //Рабочая частота
        public int F
        {
            set
            {F_ = value;}
            get{return F_;}
        }
        
        //Полное комплексное сопротивление Z
        public string Z
        {
            get
            {
                // Plain concatenation with current-culture number formatting, so a negative Xs
                // appears as "+j-5".
                return Rs.ToString()+"+j"+Xs.ToString();
            }
        }

        //Модуль комплексного сопротивления
        public Double ModulZ
        {
            set{ ModulZ_ = value;}
            get{return ModulZ_;}
        }
        //активная составляющая проводимости вып-ля
        public Double Gp
        {
            get
            {
                // Gp and Bp are the real and imaginary parts of 1/Z, the denominator being ModulZ
                // squared; the example gives 0.0866, -0.05 and ModulY 0.1. A zero modulus yields
                // NaN rather than an exception.
                return Rs/(Math.Pow(Rs,2)+Math.Pow(Xs,2));
            }   
        }
        //Реактивная составляющая проводимости вып-ля
        public Double Bp
        {
            get
            {
                return (-Xs / (Math.Pow(Rs, 2) + Math.Pow(Xs, 2)));
            }
        }
        //Полная комплексная проводимость Y
        public string Y
        {
            get
            {
                return (Gp.ToString()+"+j"+Bp.ToString());
            }
        }
        //Модуль комплексной проводимости Y;
        public Double ModulY
        {
            get
            {
                return (Math.Sqrt(Math.Pow(Gp,2)+Math.Pow(Bp,2)));
            }
        }
           //Ёмкость Cs
        public Double Cs
        {
            get
            {
                // A zero F or Xs gives an infinite double rather than throwing.
                return(-1/(2.0 * Math.PI * F_ * Xs));
            }
        }
           //Ёмкость Cp
        public Double Cp
        {
            get
            {
                return (Bp/(2.0 * Math.PI * F_));
            }
        }
           //Индуктивность Ls
        public Double Ls
        {
            get
            {
                return (Xs/(2*Math.PI*F_));
            }
        }
           //Индуктивность Lp
        public Double Lp
        {
            get
            {
                return (-1/(2*Math.PI*F_*Bp));
            }
        }
          //Сопротивление Rp
        public Double Rp
        {
            get
            {
                return 1 / Gp;
            }
        }
          //Добротность Q
        public Double Q
        {
            get
            {
                // D is the reciprocal of Q; the example gives Q≈-0.577.
                return (-1 * Xs / Rs);
            }
        }
          //Потери D

        public Double D
        {
            get
            {
                return (-1 * Rs / Xs);
            }
        }
          //Фаза через уголь Phi.
          public Double Phi
          {
              get
              {
                  // Converts the stored radians to degrees and negates them, and Teta negates
                  // again.
                  return ( -180 * Phi_ / Math.PI);
              }

              set
              {
                  // The value is stored unconverted as the radian angle that Teta reads.
                  Phi_ = value;
              }
          }
          //Фаза через УГОЛ Teta.
         public Double Teta
         {
             get
             {
                 return ( -1 * Phi);
             }
         }
    }
}
