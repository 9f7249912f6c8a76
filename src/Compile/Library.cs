using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;


namespace our_r_er1_make.Compile
{
    /// <summary>
    /// 库类
    /// </summary>
    public class Library
    {
        /** Variants */

        /// <summary> The group we are compiling with regards to / Flat or architecture. </summary>
        private enum LibraryLayout { FLAT, RECURSIVE };

        /** Different layouts folders can have. */

        /// <summary> Library layout. </summary>
        private LibraryLayout layout { get; set; }

        /// <summary> Must-have Properties. </summary>
        private static List<String> MANDATORY_PROPERTIES = new List<string>(
            new string[]{ "name", "version", "author", "maintainer", "sentence", "paragraph", "url" });
        /// <summary> Possible Categories. </summary>
        private static List<String> CATEGORIES = new List<string>(
            new string[] { "Display","Communication","Signal Input/Output","Sensors",	"Device Control","Timing","Data Storage","Data Processing","Other","Uncategorized"});

        /**
         * @brief Creates a library in defined folder.
         * @param libFolder The library folder.
         */
        public Library(String libFolder)
        {
            // If the folder does not exist, nothing is set; 库名, 库路径 and supportsArchitecture then
            // throw NullReferenceException.
            init(new DirectoryInfo(libFolder));
        }

        /**
        * @brief Creates a library in defined folder.
        * @param libFolder The library folder.
        */
        public Library(DirectoryInfo libFolder)
        {
            init(libFolder);
        }

        /// <summary> Library name. </summary>
        private String name;
        /// <summary> Architecture(s) supported by the library. </summary>
        private List<String> architectures;
        /// <summary>  Folder where the library is placed. </summary>
        private DirectoryInfo folder;


        /**
        * @brief Internal init of class.
        * @param libFolder Library folder to init class with.
        */
        private void init(DirectoryInfo libFolder)
        {
            // Test if the library folder exists.
            if (libFolder.Exists)
            {
                // A library.properties file in the folder selects the newer library format;
                // without it the folder is treated as a legacy library.
                String filePath = libFolder.FullName+ "\\library.properties";

                // Handle the two different kinds of libraries: Old && new.
                if (!File.Exists(filePath))
                    createLegacyLibrary(libFolder);
                else
                    createLibrary(libFolder);
            }
        }

        /**
        * @brief Create new library.
        * @param libFolder Library folder.
        */
        private void createLibrary(DirectoryInfo libFolder)
        {
            // Check for illegal folders.
            if (Directory.Exists(libFolder.FullName + "\\arch"))
                throw new IOException("'arch' 文件夹中不再支持！ 详见 http://goo.gl/gfFJzU for more information");

            // Check which layout the library uses.
            if (Directory.Exists(libFolder.FullName + "\\src"))
            {
                layout = LibraryLayout.RECURSIVE;
                if (Directory.Exists(libFolder.FullName + "\\utility"))
                {
                    // Both layout 2 and 3 used!
                    throw new IOException("库不能同时使用 “src” 和 “utility” 文件夹。");
                }
            }
            else
            {
                layout = LibraryLayout.FLAT;
            }
            // Save path for later!
            folder = libFolder;

            // The architectures are the comma-separated list on the architectures= line of
            // library.properties.
            architectures = new List<string>();
            foreach (String line in File.ReadAllLines(libFolder.FullName + "\\library.properties"))
            {
                String[] kv = line.Split(new char[] { '=' }, 2);
                if (kv.Length == 2 && kv[0].Trim() == "architectures")
                    architectures.AddRange(kv[1].Split(',').Select(a => a.Trim()));
            }

            // Not a legacy library.
            isLegacy = false;
        }

        /**
        * @brief Create legacy library.
        * @param libFolder Library folder.
        */
        private void createLegacyLibrary(DirectoryInfo libFolder)
        {
            // Save path for later!
            folder = libFolder;

            // Library always in flat layout.
            layout = LibraryLayout.FLAT;

            // A legacy library is named after its folder and lists no architectures, so the string
            // overload of supportsArchitecture always returns false for it.
            name = libFolder.Name;

            architectures = new List<string>();

            // Set to legacy.
            isLegacy = true;
        }

        /**
         * @brief Returns true if architecture is supported.
         * @param reqArch
         * Architecture to check if supported.
         * @return
         * True if library supports the architecture, false otherwise.
         */
        public bool supportsArchitecture(String reqArch)
        {
            // A "*" entry in the library's own list means it accepts any architecture.
            return (architectures.Contains(reqArch) ||
                ( architectures.Contains("*") ));
        }

        /**
         * @brief Returns true if any of the specified architectures is supported.
         * @param reqArchs
         * List of architectures to check if supported.
         * @return
         * True if library supports any of the architectures, false otherwise.
         */
        public bool supportsArchitecture(List<String> reqArchs)
        {
            // A "*" in the requested list accepts any library, even one listing no architectures.
            if (reqArchs.Contains("*"))
                return true;

            foreach (String arch in reqArchs)
                if (supportsArchitecture(arch))
                    return true;
            return false;
        }

        public String 库名
        {
            get
            {
                // The name is always taken from the folder name, not from the name field.
                return folder.Name;
            }
        }

        public DirectoryInfo 库目录信息
        {
            get
            {
                return folder;
            }
        }

        /**
        * @brief Return library path.
        * @return Library path.
        */
        internal String 库路径()
        {
            // A flat library compiles from its folder; a recursive one compiles from its src
            // subfolder.
            switch (layout)
            {
                case LibraryLayout.FLAT:
                    return folder.FullName;
                case LibraryLayout.RECURSIVE:
                    return common.路径字符串拼接( folder.FullName , "src" );
            }

            return null;
        }

        /// <summary>
        /// Whether the library is new or was made before dot-a linkage.
        /// </summary>
        public bool isLegacy { get; set; }


        public Boolean useRecursion
        {
            get
            {
                return (layout == LibraryLayout.RECURSIVE);
            }
        }
    }
}
