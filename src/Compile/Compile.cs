/*
 * Drives one build: it loads build preferences from the system library path and preprocesses a
 * one-line program to find the libraries behind the headers it reaches. It then compiles each of
 * those libraries and the variant, wire and core folders by filling command recipes from the
 * preferences and running them as external processes. The stages share static state: prefs,
 * importedLibraries, objectFiles, verbose and the success flag is编译成功. Any step can clear that
 * flag (a tool writing to stderr clears it), and each later stage checks it before continuing.
 * 编译程序 must be called first, because it creates prefs and resets the flag that every other method
 * here reads.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Media;
using System.Windows;
using System.Linq;

namespace our_r_er1_make.Compile
{
    /**
     编译系统类
     */
    public static class Compile
    {
        /// <summary>
        /// Rebuilds prefs from common.系统库路径 and clears the success flag on every call, then returns
        /// that flag. A step that throws and a tool that writes to stderr both end as false.
        /// </summary>
        public static Boolean 编译程序()
        {
            String program;
            // This single include line is all the preprocessor receives. The libraries that get
            // compiled are therefore those reached from SYSTEM.h and, through 搜索需要用到的头文件, from the
            // headers it includes in turn.
            program = "#include <SYSTEM.h>\r\n";

            // Initialise preferences.
            prefs = new PreferencesMap(common.系统库路径);

            // The flag is static and outlives a build, so it must be reset here, or one failed
            // build would stop every later one at its first check.
            is编译成功 = true;

            try
            {
                // Compile!
                _Compile(program);
            }
            catch (Exception e)
            {
                // A thrown step is reported in red and counted as a failed build rather than
                // propagated.
                Program.w.列表添加文本(e.Message, Colors.Red);
                is编译成功 = false;
            }

            return is编译成功;
        }


        /// <summary>
        /// 取值_百分比 is a percentage from 0 to 100 and is scaled to a fraction for the progress bar,
        /// so 30 becomes 0.3. CompileFiles omits 列表框文本, so null is passed on to 列表添加文本 as it is.
        /// </summary>
        private static void 提示框(Double 取值_百分比, String 进度条文本="", String 列表框文本=null)
        {
            Program.w.设置进度条进度(取值_百分比 / 100);
            Program.w.设置进度条文本( 进度条文本);
            Program.w.列表添加文本(列表框文本);
        }

        /**
         编译器 - 总过程
         */
        private static void _Compile( String code)
        {
            // ExecAsynchronously builds its argument string only inside its verbose branch. With
            // this set to false, tools would be started with no arguments.
            verbose = true;
            // Both collections are recreated per build, so objects and libraries from an earlier
            // build are not carried over.
            objectFiles = new List<string>();
            importedLibraries = new Dictionary<string, Library>();

            提示框(100,"代码预处理","代码预处理");
            // Preprocessing fills importedLibraries, which the include list below reads, so this
            // call has to come first.
            预处理(code);

            // Create the library include path.
            List<string> include开始的文件夹 = new List<string> {
            prefs["build.core.path"] };

            if (prefs.GetFile("build.variant.path") != null)
                include开始的文件夹.Add(prefs["build.variant.path"]);

            // Each library contributes its source folder: the src subfolder for a recursive
            // layout, the folder itself for a flat one. That lets libraries and the core include
            // each other's headers.
            foreach (Library lib in importedLibraries.Values)
            {
                include开始的文件夹.Add(lib.库路径());
            }
            if (verbose)
                Debug.Write("\r\n");


            // Make a list with architecture, “sam” and any hardware-level overrides.
            List<string> consideredArchitectures = new List<string>( new string[] { "sam" });

            // Check hardware-level overrides if there are some.
            if (prefs.ContainsKey("architecture.override_check"))
            {
                // The value is split on commas without trimming, so "a, b" adds "a" and " b" next
                // to "sam".
                String[] hworchk = prefs.Get("architecture.override_check").Split( new char[]{','});
                consideredArchitectures.AddRange(hworchk);
            }


            提示框(100, "编译主程序", "编译主程序");


            提示框(100, "编译库文件", "编译库文件");

            // Compile Libraries.
            CompileLibraries(include开始的文件夹);

            // Once a library has failed, the core is not compiled.
            if (!is编译成功)
            {
                return;
            }

            提示框(100, "编译内核", "编译内核");
            // CompileCore copies this list into a new one and does not change the caller's list.
            CompileCore(include开始的文件夹);


            if (!is编译成功)
            {
                return;
            }
            提示框(100, "链接文件", "链接文件");


            if (!is编译成功)
                return;
            提示框(100, "编译完成", "编译完成");

        }

        #region compile sketch
        /// <summary>
        /// Compiles the Sketch: compiles every file in the program's buildfolder
        /// </summary>
        private static void CompileSketch(List<String> includeFolders)
        {
            // Sources in build.path are compiled into that same folder, so their objects sit
            // beside them.
            string buildFolder = prefs["build.path"];

            objectFiles.AddRange(CompileFiles(buildFolder, buildFolder, false, includeFolders));
        }

        private static void CompileLibraries(List<String> includeFolders)
        {
            // The loop stops at the first library whose compile clears the success flag.
            foreach (Library lib in importedLibraries.Values)
            {
                CompileLibrary(lib, includeFolders);
                if (!is编译成功)
                {
                    return;
                }
            }

        }

        private static void CompileLibrary(Library lib, List<string> includeFolders)
        {
            string srcFolder = lib.库路径();
            // Each library gets its own output folder, derived from build.path and the library
            // name, so objects from different libraries do not overwrite one another.
            string buildLibPath = prefs.GetFile("build.path", lib.库名);

            if (lib.useRecursion)
            {
                RecursiveCompileFilesInFolder(buildLibPath, srcFolder, includeFolders);
            }
            else
            {
                string utilityPath = common.路径字符串拼接( srcFolder , "utility");
                string utilityOutPath = common.路径字符串拼接( buildLibPath , "utility");
               
                // includeFolders is the list created in _Compile and shared by every library, so
                // the utility folder is added only for this library. It is removed again so that
                // it does not leak into the include paths of later libraries.
                includeFolders.Add(utilityPath);
                CompileFilesInFolder(buildLibPath, srcFolder, includeFolders);
                CompileFilesInFolder(utilityOutPath, utilityPath, includeFolders);
                includeFolders.Remove(utilityPath);
            }
        }


        private static void RecursiveCompileFilesInFolder(string srcBuildFolder, string srcFolder, List<string> includeFolders)
        {

            // Checking the flag on entry stops a failure in one branch from compiling deeper
            // folders.
            if (!is编译成功)
                return;

            CompileFilesInFolder(srcBuildFolder, srcFolder, includeFolders);

            // Each returned path is compiled into a build folder joined from srcBuildFolder and
            // that path, then recursed into.
            string[] subfolders = common.get目录下所有指定类型的文件(srcFolder, "CVS");
            foreach (var srcSubFolder in subfolders)
            {
                String libBuildSubFolder = common.路径字符串拼接( srcBuildFolder , srcSubFolder);
                RecursiveCompileFilesInFolder(libBuildSubFolder, srcSubFolder, includeFolders);
                if (!is编译成功)
                {
                    break;
                }
            }

        }

        private static void CompileFilesInFolder(string buildFolder, string srcFolder, List<string> includeFolders)
        {
            // The compiler tools write objects into buildFolder, so it must exist before any
            // command runs.
            CreateFolder(buildFolder);
            List<string> objectpaths = CompileFiles(buildFolder, srcFolder, false, includeFolders);
            objectFiles.AddRange(objectpaths);
        }
        #endregion


        private static void CreateFolder(string folder)
        {               
            if ( Directory.Exists(folder) )
                return;

            Directory.CreateDirectory(folder);
        }

        #region compile core

        /// <summary>
        /// Builds the variant, wire and core folders into one buildPath. Object names come only
        /// from source file names, so equal file names in these folders overwrite each other's
        /// objects. Objects from variant and wire are added to objectFiles. Core objects are
        /// compiled and copied, but the list CompileFiles returns for them is discarded here.
        /// </summary>
        private static void CompileCore(List<string> inc)
        {
            string corePath = prefs["build.core.path"];
            string variant_path = prefs["build.variant.path"];
            string wirePath = prefs["build.wire.path"];
            string buildPath = prefs["build.path"];

            // include core path and all other included paths
            List<string> incNew=new List<string> {corePath};
            // Resulting order: core path, the caller's folders, then variant and wire once they
            // are known.
            incNew.AddRange(inc);

            // A variant or wire path for which the indexer yields null is neither added to the
            // include list nor compiled.
            if (variant_path != null) incNew.Add(variant_path);
            if (variant_path != null) objectFiles.AddRange(CompileFiles(buildPath, variant_path, true,incNew));

            if (wirePath != null) incNew.Add(wirePath);

            if (wirePath != null) objectFiles.AddRange(CompileFiles(buildPath, wirePath, true, incNew));
            if (!is编译成功)
                return;

            CompileFiles(buildPath, corePath, true, incNew);
        }
        #endregion

        #region compile linker
        /// <summary>
        /// Joins every collected object into one quoted, space-separated string and fills
        /// recipe.c.combine.pattern with it. For example, a.o and b.o become "\"a.o\" \"b.o\"".
        /// </summary>
        private static void CompileLink()
        {
            // This return also keeps the Substring(1) below from running on an empty string.
            if (objectFiles.Count == 0)
                return;
            string extraFlags = "";
            if (prefs.Get("build.mcu").Equals("atmega2560"))
                extraFlags = ",--relax";

            // Add the object files.
            String objs = "";
            foreach (var file in objectFiles)
                objs += " \"" + file + "\"";

            // Skip first white-space character.
            objs = objs.Substring(1);

            // Combine!
            PreferencesMap dict = prefs;
            string flagsPattern = dict.Get("compiler.c.elf.flags") + extraFlags;
            // dict is the same object as prefs. The extended flags are written back, so each
            // further call on an atmega2560 build appends another ",--relax".
            dict.Put("compiler.c.elf.flags", flagsPattern);
            dict.Put("archive_file", "core.a");
            dict.Put("object_files", objs);
            dict.Put("ide_version", "10600");
            
            // Use the combine pattern.
            String arPattern = prefs.GetOrExcept("recipe.c.combine.pattern");
            String[] _command;
            try
            {
                _command = StringReplacer.formatAndSplit(arPattern, dict, true);
            }
            catch (Exception e)
            {
                throw e;
            }

            // Compile!
            ExecAsynchronously(_command);

            if (!is编译成功)
            {
                return;
            }
        }
        #endregion


        #region ABANDONED METHODS
        /// <summary>
        /// Fills the named recipe from the current prefs and runs it the same way CompileLink does,
        /// writing ide_version into the shared prefs first.
        /// </summary>
        private static void RunRecipe(String recipe)
        {
            // Set additional variable.
            PreferencesMap dict = prefs;
            dict.Put("ide_version", "10600");

            // Parse command pattern from .txt and fill it with options.
            String buildCommand = prefs.GetOrExcept(recipe);
            String[] _command;
            try
            {
                _command = StringReplacer.formatAndSplit(buildCommand, dict, true);
            }
            catch (Exception e)
            {
                throw e;
            }

            // Compile!
            ExecAsynchronously(_command);

            if (!is编译成功)
            {
                return;
            }
        }
        #endregion
        /// <summary>
        /// Returns the live map, not a copy. Whatever a caller changes is seen by the next recipe
        /// that is filled.
        /// </summary>
        public static PreferencesMap GetBuildPreferences()
        {
            return prefs;
        }

 
        /**
         Scans the code for prototypes and used headers and collects the libraries to compile.
         */
        public static void 预处理(String code)
        {
            // The constructor calls 搜索库, which scans the user and system library folders to build
            // the header-to-library table used below.
            PdePreprocessor pre = new PdePreprocessor();

            StringBuilder programBuilder = new StringBuilder();
        
            programBuilder.Append(code);
            programBuilder.Append("\r\n");

            int bigCount=0;
            try
            {
                bigCount = pre.writePrefix(programBuilder.ToString());
            }
            catch 
            {
                String WRITE_ERROR = "编译输出文件夹不存在或文件夹无法写入";
                throw new Exception( WRITE_ERROR);
            }

            // Get extra imports (#include <*.h>).

            List<string> extraImports = pre.getExtraImports();

            foreach (String i in extraImports)
            {
                // Replace Header with Library if found!


                Library l = pre.importToLibraryTableget(i.ToUpper());
                // Libraries are keyed by folder name, so several headers from one library add it
                // once.
                if (l != null && !importedLibraries.ContainsKey(l.库名))
                {
                    // Add it to the libraries.
                    importedLibraries.Add(l.库名, l);
                }
            }
        }


        /** Compiles the source files of a folder. */
        private static List<String> CompileFiles(String outputPath, String sourcePath, bool recurse, List<String> includeFolders)
        {
            // Output files.
            List<string> objectPaths = new List<string>();

            // Find sources.
            List<string> sourceSFiles = FindFilesInFolder(sourcePath, "S", recurse);
            // Files are compiled in three passes, .S then .c then .cpp. Assembly files are always
            // rebuilt; C and C++ files are skipped when IsAlreadyCompiled finds them current. A
            // failure returns at once, with the failed file's object path already in the list.
            List<string> sourceCFiles = FindFilesInFolder(sourcePath, "C", recurse);
            List<string> sourceCppFiles = FindFilesInFolder(sourcePath, "CPP", recurse);

            // ASSEMBLE: Compile with avr-gcc.s-pattern
            int max = sourceSFiles.Count+sourceCFiles.Count+sourceCppFiles.Count;
            // One counter spans all three lists. With 2 .S, 3 .c and 5 .cpp files, max is 10, and
            // the first .c file reports 3/10 at 30%. With max 0 no loop runs, so the division
            // never happens.
            int i = 0;
            foreach (String sourceFile in sourceSFiles)
            {
                i++;
                double per = 100 * (float)i / (float)max;

                提示框(per, string.Format("编译进度: {0}/{1}", i, max));

                // The object name keeps the full source file name, so main.c and main.cpp become
                // main.c.o and main.cpp.o and do not collide.
                String objectPath = common.路径字符串拼接(outputPath, Path.GetFileName(sourceFile)  + ".o");
                objectPaths.Add(objectPath);

                string[] cmdArray = GetCommandCompilerByRecipe(includeFolders, sourceFile, objectPath, "recipe.S.o.pattern");

                Program.w.列表添加文本(sourceFile,Colors.Blue);
                ExecAsynchronously(cmdArray);

                if (!is编译成功)
                {
                    return objectPaths;
                }
                // An object is copied only after its compile leaves the flag set.
                拷贝o到目录(objectPath);
            }

            // COMPILE .C FILES
            foreach (String sourceFile in sourceCFiles)
            {
                i++;
                double per = 100 * (float)i / (float)max;

                提示框(per, string.Format("编译进度: {0}/{1}", i , max));

                String objectPath = common.路径字符串拼接(outputPath, Path.GetFileName(sourceFile)  + ".o");
                String dependPath = common.路径字符串拼接(outputPath, Path.GetFileName( sourceFile )  + ".d");
                objectPaths.Add(objectPath);

                // Skipped files are still listed in blue and copied. Only files that are actually
                // recompiled are listed in green.
                if (IsAlreadyCompiled(sourceFile, objectPath, dependPath))
                {
                    Program.w.列表添加文本(sourceFile, Colors.Blue);
                    拷贝o到目录(objectPath);
                    continue;
                }
                Program.w.列表添加文本(sourceFile, Colors.Green);

                // Get command.
                string[] cmdArray = GetCommandCompilerByRecipe(includeFolders, sourceFile, objectPath, "recipe.c.o.pattern");
                ExecAsynchronously(cmdArray);

                if (!is编译成功)
                    return objectPaths;

                拷贝o到目录(objectPath);
            }

            // COMPILE .CPP FILES
            foreach (String sourceFile in sourceCppFiles)
            {
                i++;
                double per = 100 * (float)i / (float)max;

                提示框(per, string.Format("编译进度: {0}/{1}", i, max));

                String objectPath = common.路径字符串拼接(outputPath, Path.GetFileName(sourceFile) + ".o");
                String dependPath = common.路径字符串拼接(outputPath, Path.GetFileName(sourceFile)  + ".d");
                objectPaths.Add(objectPath);

                if (IsAlreadyCompiled(sourceFile, objectPath, dependPath))
                {
                    Program.w.列表添加文本(sourceFile, Colors.Blue);
                    拷贝o到目录(objectPath);
                    continue;
                }

                Program.w.列表添加文本(sourceFile, Colors.Green);
                string[] cmdArray = GetCommandCompilerByRecipe(includeFolders, sourceFile, objectPath, "recipe.cpp.o.pattern");
                ExecAsynchronously(cmdArray);

                if (!is编译成功)
                    return objectPaths;

                拷贝o到目录(objectPath);
            }

            return objectPaths;
        }

        private static void 拷贝o到目录(String file)
        {
            // Every object goes flat into the o folder under the program path, and an existing
            // file is overwritten. Same-named objects from different folders therefore replace one
            // another. File.Copy throws if that folder is missing, and the exception reaches
            // 编译程序's catch.
            System.IO.File.Copy(file, common.程序所在路径 + "\\o\\" + Path.GetFileName(file), true);
        }

        /// <summary>
        /// Runs one command and waits for it. Blank tokens are dropped, the first remaining token
        /// is the executable, and the rest are joined with single spaces without adding quotes.
        /// </summary>
        private static void ExecAsynchronously(String[] _command)
        {
            // Remove useless empty space in _command.
            List<string> cmd = new List<string>();
            foreach (String c in _command)
            {
                String cc = c.Trim();
                if (cc.Length != 0)
                {
                    cmd.Add(cc);
                }
            }

            // A command with only blank tokens runs nothing and leaves the success flag unchanged.
            if (cmd.Count == 0)
                return;

            String exe = cmd[0];
            String arg = "";
            cmd.RemoveAt(0);

            Debug.Write( exe+" ");
            if (verbose)
            {
                foreach (String c in cmd)
                {
                    arg = arg + c + " ";
                    Debug.Write(c + " ");
                }
                Debug.Write("\r\n");
            }

            try
            {
                Process proc = new Process();
                proc.StartInfo.FileName = exe;
                proc.StartInfo.Arguments = arg;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.RedirectStandardError = true;
                proc.OutputDataReceived += new DataReceivedEventHandler(Process_OutputDataReceived);
                proc.ErrorDataReceived += new DataReceivedEventHandler(Process_ErrorDataReceived);
                proc.Start();

                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();

                // The parameterless WaitForExit also waits for the redirected output and error
                // streams to drain. Every stderr line has therefore reached
                // Process_ErrorDataReceived, and may have cleared the flag, before the caller
                // checks it.
                proc.WaitForExit();
                proc.Dispose();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Success is decided here rather than by exit code: any non-blank stderr line, warnings
        /// included, is shown in red and fails the build.
        /// </summary>
        static void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {

            if (!string.IsNullOrWhiteSpace(e.Data))
            {

                Debug.WriteLine("ERROR:" + e.Data);
                Program.w.列表添加文本(e.Data,Colors.Red);
                is编译成功 = false;
            }
        }

        static void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Data is null when the stream ends; the line is written anyway.
            Debug.WriteLine("OUT:" + e.Data);
        }

        /// <summary>
        /// Writes includes, source_file and object_file into the shared prefs, replacing the
        /// previous file's values, then fills and splits the named recipe with them.
        /// </summary>
        private static String[] GetCommandCompilerByRecipe(List<String> includeFolders, String sourceFile, String objectFile,String recipe)
        {
            // Prepare variables for recipe.
            String includes = PrepareIncludes(includeFolders);

            PreferencesMap dict = prefs;
            dict.Put("ide_version", "10600");
            dict.Put("includes", includes);
            dict.Put("source_file", sourceFile);
            dict.Put("object_file", objectFile);



            // Parse recipe.
            String pattern = prefs.GetOrExcept(recipe);
            try
            {
                return StringReplacer.formatAndSplit(pattern, dict, true);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Each folder becomes a quoted -I option. For example, C:\a and C:\b give "\"-IC:\a\"
        /// \"-IC:\b\"". Substring(1) drops the leading space and would throw on an empty list; the
        /// lists built in _Compile always start with the core path.
        /// </summary>
        private static String PrepareIncludes(List<string> includeFolders)
        {
            string includes = "";
            foreach (String i in includeFolders)
                includes = includes + " \"-I" + i + "\"";
            return includes.Substring(1);
        }

        /**
           * Locate files of a specific type in a folder.
           *
           * @param folder
           *            The parent folder
           * @param extension
           *            The file extension
           * @param recurse
           *            Whether to recurse into subfolders
           *
           * @return A list of the located files
           */
        public static List<String> FindFilesInFolder(string _folder, string extension, bool recurse)
        {
            List<String> files = new List<String>();

            // A path that is a file, a missing folder or a hidden folder yields an empty list.
            if (File.Exists(_folder))
            {
                return new List<string>();
            }

            if (!Directory.Exists(_folder))
            {
                return new List<string>();
            }

            DirectoryInfo folder = new DirectoryInfo(_folder);

            if ((folder.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
            {
                // Skip hidden folders
                return new List<string>();
            }

            // Candidates come from common.get目录下所有指定类型的文件包括子文件夹 and are filtered below.
            List<String> subfiles = new List<String>(common.get目录下所有指定类型的文件包括子文件夹(folder.FullName, extension));
            if (subfiles.Count == 0)
            {
                return new List<string>();
            }

            foreach (String subfileName in subfiles)
            {
                if ((File.GetAttributes(subfileName) & FileAttributes.Hidden) == FileAttributes.Hidden)
                {
                    // Skip hidden files
                    continue;
                }

                // The extension is compared in upper case with its dot, so "S" accepts both x.s
                // and x.S, and "CPP" accepts x.cpp.
                if (Path.GetExtension(subfileName).ToUpper() == "." + extension.ToUpper())
                    files.Add(subfileName);
            }

            return files;
        }

        /// <summary>
        /// Reports an object as current only when all of these hold: the object and .d files exist,
        /// the source is strictly older than both, the first .d entry names this object, and every
        /// listed dependency exists and is strictly older than the object. Any exception also
        /// counts as not current.
        /// </summary>
        private static bool IsAlreadyCompiled(string _src, string _obj, string _dep)
        {
            bool is编译文件= true;
            try
            {
                if (!File.Exists(_obj)) return false;
                if (!File.Exists(_dep)) return false;

                FileInfo sourceFile = new FileInfo(_src);
                FileInfo objectFile = new FileInfo(_obj);
                FileInfo dependFile = new FileInfo(_dep);

                DateTime 修改时间_c = sourceFile.LastWriteTime;
                DateTime 修改时间_o = objectFile.LastWriteTime;

                // Equal timestamps count as stale, so a source saved in the same tick as its
                // object is recompiled.
                if (修改时间_c >= 修改时间_o) return false;

                if (修改时间_c >= dependFile.LastWriteTime) return false;

                StreamReader reader = new StreamReader(dependFile.OpenRead(), Encoding.GetEncoding("GBK"));
                String line;

                bool firstLine = true;

                while ((line = reader.ReadLine()) != null)
                {

                    // The trailing backslash that continues a make rule is cut before unescaping.
                    // For example, "  C:\src\a.h \" becomes "C:\src\a.h".
                    if (line.EndsWith("\\"))
                    {
                        line = line.Substring(0, line.Length - 1);
                    }
                    line = line.Trim();
                    line = line.Replace("\\#", "#");
                    line = line.Replace("\\ ", " ");
                    line = line.Replace("\\\\", "\\");
                    line = line.Replace("\r\n", "").Trim();

                    if (line.Length == 0)
                    {
                        continue; // Ignore empty lines.
                    }

                    // The target must stand alone on the first non-empty line, ending in a colon.
                    // A first line like "a.o: a.c" therefore fails and forces a rebuild. The
                    // comparison ignores slash direction and case against the object's absolute
                    // path.
                    if (firstLine)
                    {
                        // The first line must name the object file itself.
                        if (line.EndsWith(":"))
                        {
                            string 源文件名 = line.Substring(0, line.Length - 1).Replace("\\", "/").ToUpper();
                            string 对象源文件名 = objectFile.FullName.Replace("\\", "/").ToUpper();
                            if (对象源文件名.CompareTo(源文件名) == 0)
                            {
                                firstLine = false;
                                continue;
                            }
                            else
                            {
                                is编译文件 = false;
                                break;

                            }
                        }
                        else
                        {
                            is编译文件 = false;
                            break;
                        }
                    }

                    // Each remaining line is taken whole as one file path.
                    FileInfo f = new FileInfo(line);

                    // Does that file exist?
                    if (!f.Exists)
                    {
                        is编译文件 = false;
                        break;
                    }

                    // Is it more recent than obj?
                    if (f.LastWriteTime >= 修改时间_o)
                    {
                        is编译文件 = false;
                        break;
                    }
                }
                reader.Close();
            }
            catch
            {
                return false;
            }

            if (is编译文件)
            {
                Debug.WriteLine(string.Format("使用以前编译的文件: {0}", _obj));
            }
            return is编译文件;
        }

        /// <summary>
        /// Applies the same replacements as the loop in IsAlreadyCompiled. For example, "my\
        /// file.h" becomes "my file.h", and "a\\b" becomes "a\b".
        /// </summary>
        public static String UnescapeDepFile(String line)
        {
            line = line.Replace("\\#", "#");
            line = line.Replace("\\ ", " ");
            line = line.Replace("\\\\", "\\");
            line = line.Replace("\r\n", "").Trim();
            return line;
        }

        /** Build Preferences. */
        public static PreferencesMap prefs = null;
        /// <summary> List of imported libraries. </summary>
        static Dictionary<string, Library> importedLibraries;

        /// <summary> Sketch files compiled (paths)</summary>
        static List<string> objectFiles;




        /// <summary> Verbose compiler output. </summary>
        static bool verbose;


        /// <summary> Compilation success.</summary>
        private static bool is编译成功 = true;
    }
}
