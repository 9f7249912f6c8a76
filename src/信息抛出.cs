/*
 * Wraps an optional text callback and an optional progress callback so callers can report without
 * checking for null; each method does nothing when its delegate is missing.
 */
using System.Windows.Media;

namespace our_r_er1_make
{
    public class 信息抛出
    {
        private 回调 w;
        private 进度 p;
        public 信息抛出(回调 w)
        {
            this.w = w;
            this.p = null;
        }
        public 信息抛出(回调 w, 进度 p)
        {
            this.w = w;
            this.p = p;
        }
       public void put(string s)
        {
            if (this.w != null)
            {
                // The one-argument overload reports in black.
                this.w(s, Colors.Black);
            }
        }
       public void put(string s,Color c)
       {
           if (this.w != null)
           {
               this.w(s,c);
           }
       }
       public void 设置进度(double d)
       {
           if (this.p != null)
           {
               this.p(d);
           }
       }

        public delegate void 进度(double d);
        public delegate void 回调(string s, Color c);


    }

}
