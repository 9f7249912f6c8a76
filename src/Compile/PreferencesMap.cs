/**
 * PreferencesMap: a Dictionary that reads and parses the platform.txt
 * file found in a folder as a list of key=value lines, skipping empty
 * lines and comments starting with '#', and then adds the fixed
 * board and build settings.
 */

using System;
using System.IO;
using System.Collections.Generic;

namespace our_r_er1_make.Compile
{
    public class PreferencesMap : Dictionary<string, string>
    {
        /// <summary>
        /// Fills the map from platform.txt in dir, then adds the fixed board, build and runtime
        /// keys listed below.
        /// </summary>
        public PreferencesMap(String dir)
        {


            String platformFile = common.路径字符串拼接(dir, "platform.txt");

            if (!File.Exists(platformFile))
            {
                // A missing platform.txt leaves the map empty, without the fixed board keys
                // either.
                return;
            }

            StreamReader fileReader = new StreamReader(new FileStream(platformFile, FileMode.Open));
            try
            {
                String line;
                while ((line = fileReader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0)
                        continue;
                    if (line[0] == '#')
                        continue;
                    // Only the first '=' splits, so a value may itself contain '='; lines without one
                    // are skipped.
                    int equals = line.IndexOf('=');
                    if (equals == -1)
                        continue;
                    String key = line.Remove(equals).Trim();
                    String value = line.Substring(equals + 1).Trim();
                    // Add throws ArgumentException if a key repeats in the file or matches one of the
                    // fixed keys added below; the file is closed all the same.
                    this.Add(key, value);
                }
            }
            finally
            {
                fileReader.Close();
            }

            // Boards and platforms txt
            Add("runtime.ide.path", common.程序所在路径);
            Add("board", "arduino_due_x_dbg");
            Add("build.arch", "SAM");
            Add("build.board", "SAM_DUE");
            Add("build.core", "arduino");
            Add("build.core.path", common.系统库路径+"cores\\arduino");            
            Add("build.f_cpu", "84000000L");
            Add("build.ldscript", "linker_scripts\\gcc\\flash.ld");
            Add("build.mcu", "cortex-m3");
            Add("build.path", common.temp编译路径);
            Add("build.pid", "0x003e");
            Add("build.system.path", common.系统库路径+"system");
            Add("build.usb_product", "\"\"\"\"Arduino Due\"\"\"\"");
            Add("build.variant", "arduino_due_x");
            Add("build.variant.path", common.系统库路径+"variants\\arduino_due_x");
            Add("build.variant_system_lib", "libsam_sam3x8e_gcc_rel.a");
            Add("build.wire.path", common.系统库路径+"libraries\\Wire");
            Add("build.verbose", "true");
            Add("build.vid", "0x2341");
            Add("build.warn_data_percentage", "75");

            // Arduino IDE's runtime variables
            Add("runtime.ide.version", "10600");
            Add("runtime.os", "windows");
            // Put, not Add, so a build.extra_flags from platform.txt is replaced.
            // {build.usb_flags} is left for StringReplacer to resolve.
            Put("build.extra_flags", "-D__SAM3X8E__ -mthumb {build.usb_flags}");

        }

        /**
         * Puts the specified key and value into the PreferencesMap.
         * If the PreferencesMap contains the specified key already, deletes
         * the old one and put the new one. The PreferencesMap doesn't allow
         * duplicate keys.
         *
         * @param key the key
         * @param value the value
         */
        internal void Put(String key, String value)
        {
            // Remove then Add keeps the key unique, so Dictionary.Add never throws here.
            if (this.ContainsKey(key))
                this.Remove(key);
            this.Add(key, value);
        }

        /**
         * Gets the value mapped by the specified key.
         *
         * @param key the key
         * @return the value associated with key
         * @throws Exception if the value mapped by the key is null
         */
        internal string GetOrExcept(String k)
        {
            // A missing key throws KeyNotFoundException from the indexer; only a key stored with a
            // null value reaches the check below.
            String value=this[k];
            if (value == null)
                throw new Exception(k);
            return value;
        }

        /**
         * Gets the file or folder mapped by the specified key.
         * 
         * @param key the key
         * @return the file or folder where key points to
         */
        internal FileInfo GetFile(String key)
        {
            // A missing key throws KeyNotFoundException; a blank or all-space value gives null,
            // not a FileInfo.
            String item = this[key].Trim();
            if (item.Length == 0)
                return null;
            return new FileInfo(item);
        }

        /**
         * Gets the value mapped by the specified key.
         *
         * @param key the key
         * @return the value associated with key
         */

        internal string Get(string p)
        {
            return this[p];
        }

        /**
         * Gets the file or folder mapped by the specified key.
         * This version appends subFolder right after what
         * is returned, to resolve paths.
         *
         * @param key the key
         * @param subFolder the path to append after the value found
         * @return the file or folder where key points to
         */
        public string GetFile(String key, String subFolder)
        {
            // A missing key still throws here; null is returned only for a key stored with a null
            // value.
            String value = this[key];
            if (value == null)
                return null;
            return common.路径字符串拼接(value, subFolder);
        }
    }
}
