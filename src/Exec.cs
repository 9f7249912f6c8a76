/*
 * Runs an external program synchronously with stdout and stderr redirected. Each non-blank line
 * goes to the 管道数据输出 or 管道错误输出 event when it has a subscriber, and otherwise to Debug output and
 * the 信息抛出 instance in w. Run returns false when the file is missing or the process cannot start;
 * otherwise it returns err_flag, which only an unsubscribed stderr line clears.
 */
using System;

using System.Diagnostics;
using System.Windows.Media;


namespace our_r_er1_make
{
    public class Exec
    {
        /// <summary>
        /// Reset to true at the start of each Run. With a 管道错误输出 subscriber it is never cleared, so
        /// Run then returns true even if the program wrote errors.
        /// </summary>
        bool err_flag = true;


        信息抛出 w = null;
        public Exec(信息抛出.回调 回调)
        {
            w = new 信息抛出(回调);
        }
        public Exec(信息抛出 ww)
        {
            w = ww;
        }
        /// <summary>
        /// With this constructor w stays null, so unsubscribed stdout lines go only to Debug and
        /// failure messages are dropped.
        /// </summary>
        public Exec() { }
        public bool Run(string file, string par = null)
        {
            if (System.IO.File.Exists(file))
            {
                err_flag = true;
                try
                {
                    Debug.WriteLine(file + "  " + par);
                    Process p = new Process();
                    p.StartInfo.FileName = file;
                    p.StartInfo.Arguments = par;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardError = true;//转向打印

                    // The handlers are attached and the asynchronous reads start right after
                    // Start, so both pipes are drained while the program runs and a chatty child
                    // does not block on a full pipe.
                    p.OutputDataReceived += new DataReceivedEventHandler(Process_OutputDataReceived);
                    p.ErrorDataReceived += new DataReceivedEventHandler(Process_ErrorDataReceived);
                    p.Start();
                    p.BeginOutputReadLine();                    //执行异步读取
                    p.BeginErrorReadLine();//执行异步读取
                    // Waiting without a timeout also waits for the redirected streams to end, so
                    // every handler call has happened before err_flag is read below.
                    p.WaitForExit();
                    p.Dispose();

                }
                catch (Exception ex)
                {
                    if (管道错误输出 != null)
                    {
                        管道错误输出(ex.Message);
                    }
                    else
                    {
                        w?.put(ex.Message,Colors.Red);
                    }
                    return false;
                }

                return err_flag;
            }
            else
            {
                string str = "找不到文件：" + file;
                if (管道错误输出 != null)
                {
                    管道错误输出(str);
                }
                else
                {
                    w?.put(str, Colors.Red);
                }
                return false;
            }


        }

        /// <summary>
        /// 错误信息接收
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {

            if (!string.IsNullOrWhiteSpace(e.Data))
            {
                if (管道错误输出 != null)
                {
                    管道错误输出(e.Data);
                }
                else
                {
                    Debug.WriteLine(e.Data);
                    err_flag = false;
                    w?.put(e.Data, Colors.Red);
                }
            }
        }

        /// <summary>
        /// 输出信息接收
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.Data))
            {
                if (管道数据输出 != null)
                {
                    管道数据输出(e.Data);
                }
                else
                {
                    Debug.WriteLine(e.Data);
                    w?.put(e.Data);
                }
            }
        }

        public delegate void 管道数据输出_delegate(string s);
        public delegate void 管道错误输出_delegate(string s);
        public event 管道数据输出_delegate 管道数据输出;
        public event 管道错误输出_delegate 管道错误输出;
    }
}
