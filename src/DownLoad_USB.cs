/*
 * Flashes a firmware file to a board over a USB serial port by running bossac.exe through Exec,
 * with a limited number of retries. downLoad takes a port from 获取主机端口 and touches it with 清除主控程序
 * when it is not already the download type, then runs the tool; the pipe handlers translate the
 * tool's lines and pass progress to Program.w. The loop and the handlers share 错误信息, which is set
 * by stderr lines and cleared by a "CPU reset." line, and mess, the progress label.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Threading;


namespace our_r_er1_make
{
    public class DownLoad_USB//小无刷，大USB下载电机bin
    {
        /// <summary>
        /// Null while the current attempt counts as successful, so downLoad returns null on success
        /// and the error text otherwise.
        /// </summary>
        private string 错误信息 = null;
        /// <summary>
        /// 下载
        /// </summary>
        /// <param name="binFile">二进制固件位置</param>
        /// <returns>执行状态</returns>
        public string downLoad(string binFile)
        {
            List<SerialName> serials = 获取主机端口();
            if (serials.Count <= 0)
            {
                return "没有找到可用的下载端口，或者驱动没有正确安装。";
            }
            try
            {

                Exec e1 = new Exec();
                e1.管道数据输出 += new Exec.管道数据输出_delegate(Exec_管道数据输出);//无换行，等待进度//数据整理
                e1.管道错误输出 += new Exec.管道错误输出_delegate(Exec_管道错误输出);
                Program.w.设置进度条滚动(true);
                Program.w.列表添加文本("等待主机响应", System.Windows.Media.Colors.DarkGreen);
                int i = 0;

                Program.w.设置进度条文本("等待主机响应");

                // At most 11 attempts: i is tested before its increment, so attempts run with i =
                // 1..11, and the test at i = 11 exits with the last error still set.
                do
                {
                    if (i > 10)
                    {
                        break;
                    }//超时退出
                    // Cleared for each attempt; a path that assigns no new error ends the loop
                    // after the pause.
                    错误信息 = null;
                    i++;

                    string str = ".";
                    for (int j = 0; j < i; j++)
                    {
                        str += ".";
                    }
                    Program.w.更改列表最后一项文本( "等待主机响应" + str);

                    // Reset for each attempt because the output handler switches the label once a
                    // Verify line appears.
                    mess = "上传进度:";

                    serials = 获取主机端口();
                    if (serials.Count > 0)
                    {
                        // The list puts normal-mode ports first, then download ports, then small
                        // ports, so index 0 prefers a normal-mode port.
                        端口类型 tempType = serials[0].Type ;
                        if (tempType != 端口类型.大USB下载)
                        {
                            // After the touch the list is read again, because the first entry may
                            // now be a different port or type.
                            清除主控程序(serials[0]);
                            serials = 获取主机端口();
                        }
                        if (serials.Count > 0)
                        {
                            // A port that began in normal mode must come back as the download
                            // type; otherwise the attempt fails, and continue jumps to the loop
                            // test and skips the pause.
                            if (tempType == 端口类型.大USB正常)
                            {
                                if (serials[0].Type != 端口类型.大USB下载)
                                {
                                    错误信息 = "等待响应超时";
                                    continue;
                                }
                            }
                            // The tool targets whatever port is now first. -e erases, -w writes,
                            // -b sets boot from flash and -R resets; the path is quoted so spaces
                            // survive.
                            e1.Run(string.Format("{0}\\bossac.exe", common.程序所在路径), string.Format("--port={0} -e -w -b \"{1}\" -R",
serials[0].Port,
binFile
));// port 要大写， 传递绝对路径


                            // Run returns only after the tool exits and its output is handled, so
                            // a stored stderr line ends downLoad without another attempt.
                            if (错误信息 != null)
                            {
                                break;
                            }
                        }
                        else
                        {
                            错误信息 = "等待响应超时";
                        }
                    }
                    else
                    {
                        错误信息 = "没有找到可用的下载端口，或者驱动没有正确安装。";
                    }
                    Thread.Sleep(300);
                } while (错误信息 != null);

                return 错误信息;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }
        string mess = "";

        /// <summary>
        /// Called for each non-blank stderr line; known English phrases are replaced and the text
        /// is stored, so the last line received becomes the returned error.
        /// </summary>
        private void Exec_管道错误输出(string m)
        {
            Debug.WriteLine(m);
            m = m.Replace("SAM-BA operation failed", "操作失败");
            m = m.Replace("No device found on", "没有找到端口:");
            m = m.Replace("In function", "在函数");
            m = m.Replace("multiple definition of", "多重定义");
            m = m.Replace("first defined here", "首先在这里定义");
            错误信息 = m;
        }
        private void 清除主控程序(SerialName PortName)
        {
            try
            {
                // Opens the port at 1200 baud with DTR set, waits 100 ms and closes it; downLoad
                // then rescans and expects a changed port. Exceptions are swallowed, so a failed
                // open does not stop downLoad.
                SerialPort ser = new SerialPort(PortName.Port);
                ser.BaudRate = 1200;
                ser.DtrEnable = true;
                ser.Open();
                Thread.Sleep(100);
                if (ser.IsOpen)
                {
                    ser.Close();
                }
                ser.Dispose();
            }
            catch//监测不准 也没有关系
            {
            }
        }

        private void Exec_管道数据输出(string ss)
        {
            Debug.WriteLine(ss);
            // Clears an error recorded earlier in this attempt, which lets the loop finish as
            // successful.
            if (ss == "CPU reset.")
            {
                错误信息 = null;
            }
            bool flag = false;
            try
            {
                string str = "";
                // Reads the text between the first ']' and the last '%' as a percentage: for
                // "[=====] 45% (10/22 pages)" str is " 45", r is 45 and the fraction is 0.45.
                // Lines that lack either mark, or have '%' before ']', take the text path.
                int i = ss.IndexOf("]") + 1;
                int j = ss.LastIndexOf("%");
                if (i == 0 | j == -1 | j < i)
                {
                    flag = true;
                }
                else
                {
                    str = ss.Remove(j).Substring(i);
                    double r;
                    // The parse result is ignored, so unparsable text shows as 0%.
                    double.TryParse(str, out r);
                    Program.w.设置进度条文本(string.Format("{0}{1}%", mess, r));
                    Program.w.设置进度条进度(r / 100);
                }

            }
            catch
            {
                flag = true;
            }
            if (flag)
            {
                // Non-progress lines are translated phrase by phrase and added to the list unless
                // they are blank afterwards, so a bare "Set boot flash true" line is dropped.
                string resp = ss;

                 resp = resp.Replace("Erase flash", "擦除存储器");
                 resp = resp.Replace("done in", "用时");
                 resp = resp.Replace("seconds", "秒");

                 resp = resp.Replace("Verify", "校验");
                 resp = resp.Replace("Write", "写入");
                 resp = resp.Replace("bytes", "字节");

                 resp = resp.Replace("to flash", "到 存储器");
                 resp = resp.Replace("of flash", "在 存储器");
                 resp = resp.Replace("successful", "成功");
                 resp = resp.Replace("Set boot flash true", "");
                 resp = resp.Replace("CPU reset.", "重启主机");



                if (resp.IndexOf("Atmel SMART") > -1)//跳过,次行与下句会重复，分开写。
                {
                    resp = "";
                }

                if (!string.IsNullOrWhiteSpace(resp))
                {
                    Program.w.列表添加文本(resp);
                }

                // Tests the untranslated line, since resp no longer holds the English word.
                if (ss.IndexOf("Verify") > -1)
                {
                    mess = "校验进度:";
                }
            }
        }


        /// <summary>
        /// 获取可用端口列表
        /// </summary>
        /// <returns></returns>
        public static List<SerialName> 获取主机端口()
        {
            Guid portsClassGuid = Guid.Parse("4d36e978-e325-11ce-bfc1-08002be10318");//要小写
            List<SerialName> 大USB正常端口 = new List<SerialName>();
            List<SerialName> 小USB端口 = new List<SerialName>();
            List<SerialName> 大USB下载端口 = new List<SerialName>();
            try
            {
                using (ManagementObjectSearcher Searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity"))
                {
                    ManagementObjectCollection Collection = Searcher.Get();
                    foreach (ManagementObject Object in Collection)
                    {
                        string classGuidAsString = Object.Properties["ClassGuid"].Value as string;
                        if (!string.IsNullOrEmpty(classGuidAsString))
                        {
                            Guid classGuid = Guid.Parse(classGuidAsString);
                            if (portsClassGuid == classGuid)
                            {
                                // Takes the four characters after "VID_" and "PID_"; the sample
                                // DeviceID gives vid "03EB" and pid "6124", the download type.
                                // Other pairs are ignored.
                                string deviceId = Object.Properties["DeviceID"].Value as string;  // USB\VID_03EB&PID_6124&MI_02\7&1FBD001&0&0002
                                int vidIndex = deviceId.IndexOf("VID_") + 4;
                                string vid = deviceId.Substring(vidIndex, 4);
                                int pidIndex = deviceId.IndexOf("PID_") + 4;
                                string pid = deviceId.Substring(pidIndex, 4);
                                if (vid == "2341")
                                {
                                    if (pid == "003E")
                                    {
                                        string Name = Object.Properties["Name"].Value as string;  //USB 串行设备 (COM7) 
                                        大USB正常端口.Add(new SerialName(Name, 端口类型.大USB正常));
                                    }
                                    else if (pid == "003D")
                                    {
                                        string Name = Object.Properties["Name"].Value as string;  //USB 串行设备 (COM7) 
                                        小USB端口.Add(new SerialName(Name, 端口类型.小USB));
                                    }
                                }
                                if (vid == "03EB")
                                {
                                    if (pid == "6124")
                                    {
                                        string Name = Object.Properties["Name"].Value as string;  //USB 串行设备 (COM7) 
                                        大USB下载端口.Add(new SerialName(Name, 端口类型.大USB下载));
                                    }
                                }
                            }
                        }
                    }
                    Searcher.Dispose();
                }
            }
            catch
            {
            }
            // Any exception stops the scan but keeps the devices already sorted; the lists are
            // then joined in the order normal, download, small.
            List<SerialName> list = new List<SerialName>();

            foreach (SerialName ii in 大USB正常端口)
            {
                list.Add(ii);
            }
            foreach (SerialName ii in 大USB下载端口)
            {
                list.Add(ii);
            }
            foreach (SerialName ii in 小USB端口)
            {
                list.Add(ii);
            }
            return list;
        }

    }
}
