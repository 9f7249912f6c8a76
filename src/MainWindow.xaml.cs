/*
 * Runs a command-line-driven build-and-download pipeline for an ARM board while a WPF window shows
 * progress. The window holds a scrolling list of log entries, a progress bar and a button. Main
 * stores the arguments, starts the pipeline, then runs the application. The pipeline runs on a
 * background STA thread: `-relib` rebuilds the library archive, `-b` compiles and links the user
 * program into OurRobot.bin, `-d_usb` downloads that file, and `-off` closes the window. The
 * worker touches the UI only through MainWindow's `Dispatcher.Invoke` wrappers, and the shared
 * `isRun` flag both blocks a second run and stops the argument loop when a step fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace our_r_er1_make
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Clicking the button re-runs the pipeline through Program.start_task, using whatever
            // remains in Program.args.
            按钮.Click += 按钮_Click;

        }
        private void 按钮_Click(object sender, RoutedEventArgs e)
        {
            Program.start_task();
        }

        /// <summary>
        /// Counts entries appended so far; rows with an odd count get a light-blue background,
        /// which stripes the list. It is incremented after Invoke returns, and Invoke waits for the
        /// UI thread.
        /// </summary>
        int 列表添加文本_i = 0;
        /// <summary>
        /// Most recently appended TextBox, which 更改列表最后一项文本 rewrites in place; null until the first
        /// entry is added.
        /// </summary>
        TextBox 列表最后一项 = null;
        /// <summary>
        /// Appends a read-only, borderless, bold, wrapping monospace entry with black text and
        /// scrolls to the end. Worker threads can call it because the UI work goes through
        /// Dispatcher.Invoke.
        /// </summary>
        public void 列表添加文本(string s)
        {
            if (s == null) return;
            Dispatcher.Invoke(new Action(() =>
            {
                TextBox t = new TextBox();

                t.Foreground = new SolidColorBrush(Colors.Black);

                t.BorderThickness = new Thickness(0);
                t.IsReadOnly = true;
                if (列表添加文本_i % 2 != 0)
                {
                    t.Background = new SolidColorBrush(Color.FromRgb(220, 235, 255));
                }
                // Tag keeps the stripe brush (null on even rows) so T_MouseLeave can restore it
                // after the hover highlight.
                t.Tag = t.Background;
                t.FontWeight = FontWeights.Bold;
                t.FontFamily = new FontFamily("Courier New");
                t.TextWrapping = TextWrapping.Wrap;
                t.Text = s;
                t.MouseEnter += T_MouseEnter;
                t.MouseLeave += T_MouseLeave;
                列表最后一项 = t;
                列表框.Children.Add(t);
                列表框滚动条.ScrollToEnd();
            }));
            列表添加文本_i++;
        }

        /// <summary>
        /// Same as the one-argument overload, but the text uses the given foreground colour;
        /// pipeline errors use red and headings use blue.
        /// </summary>
        public void 列表添加文本(string s,Color c)
        {
            if (s == null) return;
            if (c == Colors.Red)
            {
                Debug.WriteLine("asdasdasd");
            }
            Dispatcher.Invoke(new Action(() =>
            {
                TextBox t = new TextBox();

                t.Foreground = new SolidColorBrush(c);

                t.BorderThickness = new Thickness(0);
                t.IsReadOnly = true;
                if (列表添加文本_i % 2 != 0)
                {
                    t.Background = new SolidColorBrush(Color.FromRgb(220, 235, 255));
                }
                t.Tag = t.Background;
                t.FontWeight = FontWeights.Bold;
                t.FontFamily = new FontFamily("Courier New");
                t.TextWrapping = TextWrapping.Wrap;
                t.Text = s;
                t.MouseEnter += T_MouseEnter;
                t.MouseLeave += T_MouseLeave;
                列表最后一项 = t;
                列表框.Children.Add(t);
                列表框滚动条.ScrollToEnd();
            }));
            列表添加文本_i++;
        }

        /// <summary>
        /// Rewrites the text and colour of the last entry instead of adding one; it does nothing
        /// when no entry exists yet.
        /// </summary>
        public void 更改列表最后一项文本(string s, Color c)
        {
            if (s == null) return;
            Dispatcher.Invoke(new Action(() =>
            {
                if (列表最后一项 == null) return;
                列表最后一项.Text = s;
                列表最后一项.Foreground = new SolidColorBrush(c);
            }));
        }
        public void 更改列表最后一项文本(string s)
        {
            if (s == null) return;
            Dispatcher.Invoke(new Action(() =>
            {
                if (列表最后一项 == null) return;
                列表最后一项.Text = s;
            }));
        }
        /// <summary>
        /// True shows the indeterminate animation, used while an external tool runs with no
        /// measurable progress.
        /// </summary>
        public void 设置进度条滚动(bool en)
        {
            Dispatcher.Invoke(new Action(() => 
            {
                进度条.IsIndeterminate = en;
            }));
        }
        /// <summary>
        /// Leaves indeterminate mode first, otherwise the animation would hide the numeric value.
        /// </summary>
        public void 设置进度条进度(double value)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if(进度条.IsIndeterminate)
                {
                    进度条.IsIndeterminate = false;
                }
                进度条.Value = value;
            }));
        }
        public void 设置进度条文本(string value)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                进度条文本.Text = value;
            }));
        }
        /// <summary>
        /// Restores the brush saved in Tag; a null Tag leaves the entry with no background, as on
        /// unstriped rows.
        /// </summary>
        private void T_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TextBox t = sender as TextBox;
            t.Background = (t.Tag as SolidColorBrush);
        }

        /// <summary>
        /// Highlights the hovered entry in light green until the mouse leaves.
        /// </summary>
        private void T_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TextBox t = sender as TextBox;
            t.Background = new SolidColorBrush(Color.FromRgb(200, 255, 200));
        }

        public void 启用按钮()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                按钮.IsEnabled = true;
            }));
        }
        public void 禁用按钮()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                按钮.IsEnabled = false;
            }));
        }
        public void 清空列表框()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                列表框.Children.Clear();
            }));
        }
        /// <summary>
        /// Closes on the UI thread. With ShutdownMode.OnMainWindowClose this ends app.Run in Main,
        /// which then exits the process.
        /// </summary>
        public void 关闭窗口() {
            Dispatcher.Invoke(new Action(() =>
            {
                Close();
            }));
        }
    }

    public static class Program
    {
        /// <summary>
        /// The window is created while Program's static fields initialize, on the STA thread that
        /// runs Main. The window must exist before the Exec below can be handed its logging method.
        /// </summary>
        public static MainWindow w = new MainWindow();
        static List<string> args = new List<string>();
        static string AppName = "OurRobot.bin";
        /// <summary>
        /// Ends with a backslash so file names are appended directly, e.g.
        /// `...\lib\OurRobot_lib.a`.
        /// </summary>
        static string 库路径 = common.程序所在路径 + @"\lib\";
        static bool isRun = false;
        /// <summary>
        /// Exec gets the one-argument 列表添加文本 as its callback.
        /// </summary>
        static Exec exec = new Exec(w.列表添加文本);
        [STAThread]
        static public void Main(string[] args)
        {
            try
            {
                // With no arguments there is nothing to run, so an error box is shown and the
                // window never opens.
                if (args.Length == 0)
                {
                    MessageBox.Show("无效的命令。", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                Program.args.AddRange(args);
                Application app = new Application();
                app.ShutdownMode = ShutdownMode.OnMainWindowClose;
                app.MainWindow = w;
                // Called before app.Run. The worker's first Dispatcher.Invoke blocks until Run
                // starts pumping the UI queue, while the calls start_task makes here on the UI
                // thread run at once.
                start_task();
                app.Run(w);
            }
            catch (Exception e)
            {
                MessageBox.Show("程序运行发生错误：\r\n\r\n" + e.Message);
            }
            // Forces the process to end, including a worker thread still running after the window
            // closed.
            Environment.Exit(0);
        }
        static void W_Closed(object sender, EventArgs e)
        {
            Environment.Exit(0);
        }
        /// <summary>
        /// Starts the worker only when no run is active; otherwise a red notice is logged. isRun is
        /// set by the worker itself.
        /// </summary>
        static public void start_task()
        {
            if (!isRun)
            {
                w.禁用按钮();
                w.清空列表框();
                Thread t = new Thread(new ParameterizedThreadStart(task));
                // The worker thread is given an STA apartment and a name.
                t.SetApartmentState(ApartmentState.STA);
                t.Name = "ER1_下载";
                t.Start(args);
            }
            else
            {
                w.列表添加文本("任务正在执行中。", Colors.Red);
            }
           
        }
        static void task(object o)
        {
            try
            {
                isRun = true;
                // `list` is the same object as the static args, so the lowercasing below rewrites
                // the stored arguments for later button runs.
                List<string> list = args;
                bool _relib = false;
                bool _b = false;
                w.禁用按钮();
                // Arguments run in order. For example, `-relib -b -d_usb -off` rebuilds the
                // library, compiles, downloads, then closes. The loop stops after the first step
                // that clears isRun.
                for (int i = 0;i < list.Count; i++)
                {
                    list[i] = list[i].ToLower();
                    switch (list[i])
                    {
                        case "-relib":
                            w.设置进度条滚动(true);
                            
                            w.列表添加文本("编译库文件", Colors.Blue);
                            // On failure the bar is left spinning; the cleanup after the loop
                            // stops it.
                            if (!relib())
                            {
                                isRun = false;
                                w.列表添加文本("编译失败", Colors.Red);
                            }
                            else
                            {
                                w.设置进度条滚动(false);
                            }
                             break;
                        case "-b":
                            w.设置进度条滚动(true);

                            w.列表添加文本("开始编译用户代码");
                            if (!MakeApp())
                            {
                                isRun = false;
                            }
                            else
                            {
                                _b = true;
                            }
                            w.设置进度条滚动(false);
                            break;
                        // Times the download. A null return means success; any other value is the
                        // error text to show.
                        case "-d_usb":
                            DateTime now = DateTime.Now;
                            w.设置进度条滚动(false);
                            DownLoad_USB download = new DownLoad_USB();
                            string ret = download.downLoad(common.temp编译路径 + "\\" + AppName);
                            w.设置进度条滚动(false);
                            w.设置进度条进度(0);
                            if (ret == null)
                            {
                                w.设置进度条文本("下载完成");
                                TimeSpan ts = DateTime.Now - now;
                                // `{2:D03}` pads milliseconds to three digits, e.g. 1 min 5 s 42
                                // ms gives "1分5秒042".
                                w.列表添加文本(string.Format("下载完成  用时: {0}分{1}秒{2:D03}", ts.Minutes, ts.Seconds, ts.Milliseconds));
                            }
                            else
                            {
                                w.设置进度条文本("下载发生错误");
                                w.列表添加文本(ret, Colors.Red);
                                isRun = false; 
                            }
                            break;
                        case "-off":
                            // Waits one second before closing, which ends the application through
                            // the window's shutdown mode.
                            Thread.Sleep(1000);
                            w.关闭窗口();
                            break;
                        // Any unknown argument is logged and stops the run.
                        default:
                            w.设置进度条滚动(false);
                            w.列表添加文本("无效的指令:" + list[i], Colors.Red);
                            isRun = false;
                            break;
                    }
                    if (!isRun) break;
                }
                if (!args.Contains("-relib"))
                {
                    if (_relib)
                    {
                        while (args.Remove("-relib"));
                    }
                    // After a successful `-b` in a run without `-relib`, every "-b" is removed
                    // from args, so a later button click does not compile again and repeats only
                    // the remaining steps such as `-d_usb`.
                    if (_b)
                    {
                        while (args.Remove("-b"));
                    }
                }
            }
            catch (Exception e)
            {
                // Unexpected exceptions are logged in red; the cleanup below still runs.
                w.列表添加文本("捕获到意外的错误：" + e.Message, Colors.Red);
            }
            
            // Runs on every path: stops the animation, resets the bar, re-enables the button and
            // clears isRun so start_task accepts a new run.
            w.设置进度条滚动(false);
            w.设置进度条进度(0);
            w.启用按钮();
            isRun = false;
        }

        static void 删除文件夹(string path)
        {
            if (Directory.Exists(path))
            {
                // Recursive delete, only when the folder exists.
                Directory.Delete(path, true);
            }
        }
        static void 删除文件(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Rebuilds the library. It clears old outputs, recreates the lib and `o` folders, and
        /// compiles through Compile.Compile.编译程序. It then builds OurRobot_lib.a from the SAM base
        /// archive plus the compiled objects, and copies the headers and linker script into 库路径. It
        /// returns false on any failure; exceptions appear in a message box, not the list.
        /// </summary>
        static bool relib()
        {
            //用户库文件处理

            string o目录 = common.程序所在路径 + @"\o";
            try
            {
                Directory.CreateDirectory(common.temp编译路径);
                w.设置进度条滚动(false);
                w.设置进度条进度(0);
                //删除原有的文件
                删除文件(common.temp编译路径 + "\\main.c.o");
                删除文件(common.temp编译路径 + "\\main.cpp.o");
                删除文件(common.temp编译路径 + "\\main.c.d");
                删除文件(common.temp编译路径 + "\\main.cpp.d");
                删除文件夹(库路径);
                删除文件夹(o目录);
                //创建库的路径
                Directory.CreateDirectory(库路径);
                //创建OUTPUT目录
                Directory.CreateDirectory(o目录);

                // Compiles into o目录. An early return here still runs the finally block that deletes
                // o目录.
                if (!Compile.Compile.编译程序())
                {
                    return false;
                }
                //复制库文件
                File.Copy(common.系统库路径 + @"variants\arduino_due_x\libsam_sam3x8e_gcc_rel.a", 库路径 + "OurRobot_lib.a", true);

                string[] fs = Directory.GetFiles(o目录, "*.o");
                foreach (var f in fs)
                {
                    string name = Path.GetFileName(f);
                    // The program-level objects (Main, sketch, DevConfig, Font) are only logged
                    // and deleted, never archived; MakeApp compiles Main and DevConfig separately.
                    if (name == "Main.cpp.o" || name == "sketch.cpp.o" || name == "DevConfig.cpp.o" || name == "Font.cpp.o")
                    {
                        w.列表添加文本("MOV " + name);
                    }
                    else if (name == "syscalls_sam3.c.o")
                    {
                        // syscalls_sam3 stays a separate object because MakeApp passes it to the
                        // linker by name.
                        File.Copy(f, 库路径 + "syscalls_sam3.c.o", true);
                        w.列表添加文本("COPY " + name);
                    }
                    else
                    {
                        // `rcs` inserts or replaces the object and refreshes the archive index.
                        // Any failure stops the rebuild.
                        if (!exec.Run(common.程序所在路径 + @"\BuildTool\bin\arm-none-eabi-ar.exe", "rcs \"" + 库路径 + "OurRobot_lib.a\" \"" + f + "\""))
                        {
                            //归档失败
                            return false;
                        }
                        w.列表添加文本("OurRobot_lib.a << " + name);
                    }
                    // Each handled object is removed from the `o` folder after processing.
                    File.Delete(f);
                }
                //获取库路径内的所有头文件 并且复制到库路径
                string[] hs = Directory.GetFiles(common.用户库路径, "*.h", SearchOption.AllDirectories);
                foreach (var h in hs)
                {
                    var file_name = Path.GetFileName(h);
                    File.Copy(h, 库路径 + file_name, true);
                    Debug.WriteLine("复制：" + h);
                }

                // The linker script named in the compiler preferences is saved as flash.ld, which
                // MakeApp passes with `-T`.
                string src = Compile.Compile.prefs["build.variant.path"] + "\\" + Compile.Compile.prefs["build.ldscript"];
                File.Copy(src, 库路径 + "flash.ld", true);
            }
            catch(Exception e)
            {
                common.错误提示框(e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            finally
            {
                // Runs on every exit path, including early returns and exceptions.
                if (Directory.Exists(o目录))
                {
                    Directory.Delete(o目录, true);
                }
            }
            return true;
        }

        /// <summary>
        /// Compiles one source with g++ for Cortex-M3 (SAM3X8E/Due defines), with 库路径 as the
        /// include path. Output goes to the temp build folder as the file name plus ".o", e.g.
        /// Main.cpp becomes Main.cpp.o, the name the link step uses. `-MMD` also writes a
        /// dependency file.
        /// </summary>
        static bool 编译文件(string cfile)
        {
            string command = common.程序所在路径 + @"\BuildTool\bin\arm-none-eabi-g++.exe";
            string commandline = string.Join(" ", "-c -gstabs -Os -w -ffunction-sections -fdata-sections -nostdlib -fno-threadsafe-statics --param max-inline-insns-single=500 -fno-rtti -fno-exceptions -Dprintf=iprintf -MMD",
                        "-mcpu=cortex-m3 -DF_CPU=84000000L -DARDUINO=10600 -DARDUINO_SAM_DUE -DARDUINO_ARCH_SAM -D__SAM3X8E__ -mthumb",
                        $"\"-I{common.程序所在路径}\\lib\"",
                        $"\"{cfile}\"",
                        "-o \"" + common.temp编译路径 + "\\" + Path.GetFileName(cfile) + ".o\"");
            if (!exec.Run(command, commandline))
            {
                //编译失败
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compiles Main.cpp, then DevConfig.cpp, from the temp build folder, links them with the
        /// library, then converts the ELF to OurRobot.bin. The first failing step logs in red and
        /// returns false.
        /// </summary>
        static bool MakeApp()
        {
            try
            {
                //编译用户主程序文件
                //编译自定义文件

                if (!编译文件(common.temp编译路径 + "\\Main.cpp"))
                {
                    w.列表添加文本("程序编译错误", Colors.Red);
                    return false;
                }
                if (!编译文件(common.temp编译路径 + "\\DevConfig.cpp"))
                {
                    w.列表添加文本("程序编译错误", Colors.Red);
                    return false;
                }



                //连接程序
                string command = "";
                string commandline = "";
                commandline += "-Os -Wl,--gc-sections -mcpu=cortex-m3";
                commandline += " \"-T" + 库路径 + "flash.ld\"";
                commandline += " -Wl,-Map,\"" + common.temp编译路径 + "\\m" + "\"";
                commandline += " -o \"" + common.temp编译路径 + "\\OurRobot.elf\"";
                commandline += " \"-L" + common.temp编译路径 + "\"";
                // `--start-group`…`--end-group` makes the linker rescan the archive and objects
                // until cross-references resolve. `--entry=Reset_Handler` sets the start symbol,
                // and the map file goes to "m" in the temp folder.
                commandline += " -mthumb -Wl,--cref -Wl,--check-sections -Wl,--gc-sections -Wl,--entry=Reset_Handler -Wl,--unresolved-symbols=report-all -Wl,--warn-common -Wl,--warn-section-align -Wl,--warn-unresolved-symbols -Wl,--start-group";
                commandline += " \"" + 库路径 + "OurRobot_lib.a\"";
                commandline += " \"" + 库路径 + "syscalls_sam3.c.o\"";
                commandline += " \"" + common.temp编译路径 + "\\DevConfig.cpp.o\"";
                commandline += " \"" + common.temp编译路径 + "\\Main.cpp.o\"";
                commandline += " -Wl,--end-group -lm -lgcc ";
                command = common.程序所在路径 + @"\BuildTool\bin\arm-none-eabi-gcc.exe";


                if (!exec.Run(command, commandline))
                {
                    w.列表添加文本("程序链接错误", Colors.Red);
                    return false;
                }
                //生成BIN文件

                command = common.程序所在路径 + @"\BuildTool\bin\arm-none-eabi-objcopy.exe";
                // Converts OurRobot.elf into the raw OurRobot.bin image that `-d_usb` downloads.
                commandline = $"-O binary \"{common.temp编译路径 + "\\OurRobot.elf"}\" \"{common.temp编译路径 + "\\"+ AppName}\"";
                if (!exec.Run(command, commandline))
                {
                    w.列表添加文本("程序编译错误BIN", Colors.Red);
                    return false;
                }
                w.列表添加文本("程序编译成功");
            }
            catch (Exception e)
            {
                // Unexpected exceptions are logged with the default black text, and the step
                // reports failure.
                w.列表添加文本("程序编译出现未知的错误：" + e.Message);
                return false;
            }
            return true;
            
        }

    }

}
