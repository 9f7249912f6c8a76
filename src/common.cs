using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace our_r_er1_make
{
    /// <summary>
    /// Folders of the program and its tools, and the file helpers that the jobs share.
    /// </summary>
    public static class common
    {
        /// <summary>
        /// The folder of the running exe, without a trailing separator.
        /// </summary>
        public static readonly string 程序所在路径 = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        /// <summary>
        /// The Arduino SAM platform folder (platform.txt, cores, variants, system, libraries),
        /// with a trailing backslash.
        /// </summary>
        public static readonly string 系统库路径 = 程序所在路径 + @"\hardware\arduino\sam\";
        /// <summary>
        /// One folder per user library.
        /// </summary>
        public static readonly string 用户库路径 = 程序所在路径 + @"\libraries";
        /// <summary>
        /// The build folder: Main.cpp and DevConfig.cpp come in, objects, OurRobot.elf and
        /// OurRobot.bin go out.
        /// </summary>
        public static readonly string temp编译路径 = 程序所在路径 + @"\temp";

        public static string 路径字符串拼接(string 路径, string 名称)
        {
            return Path.Combine(路径, 名称);
        }

        /// <summary>
        /// The files directly in the folder whose extension, given without the dot, matches
        /// ignoring case.
        /// </summary>
        public static string[] get目录下所有指定类型的文件(string 路径, string 类型, SearchOption 范围 = SearchOption.TopDirectoryOnly)
        {
            return Directory.GetFiles(路径, "*", 范围)
                .Where(f => string.Equals(Path.GetExtension(f), "." + 类型, StringComparison.OrdinalIgnoreCase))
                .ToArray();
        }

        public static string[] get目录下所有指定类型的文件包括子文件夹(string 路径, string 类型)
        {
            return get目录下所有指定类型的文件(路径, 类型, SearchOption.AllDirectories);
        }

        public static void 错误提示框(string 文本, MessageBoxButton 按钮, MessageBoxImage 图标)
        {
            MessageBox.Show(文本, "错误", 按钮, 图标);
        }
    }
}
