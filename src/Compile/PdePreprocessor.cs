using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows;

namespace our_r_er1_make.Compile
{
    /// <summary>
    /// 处理 包括库 和 编译用户程序
    /// </summary>
    public class PdePreprocessor
    {

        /**
        搜索库。
         */
        public void 搜索库()
        {
            // Clear!
            importToLibraryTable = new Dictionary<String, Library>();

            // add user and system lib path in list

            List<String> include开始的文件夹 = new List<String>();

            // Both library roots must exist, or GetDirectories throws. User libraries come first,
            // and since the first entry for a header name wins, a user library shadows a system
            // library with the same header.
            include开始的文件夹.AddRange( Directory.GetDirectories(common.用户库路径) );
            include开始的文件夹.AddRange(Directory.GetDirectories( common.系统库路径) );

            foreach (string 路径 in include开始的文件夹)
            {
                String[] 头文件路径文件名 = common.get目录下所有指定类型的文件包括子文件夹(路径, "h");

                foreach (string 用户包含的头文件名 in 头文件路径文件名)
                {
                    // Keys are upper-cased file names without a path, so every lookup must
                    // upper-case its header too.
                    string 头文件名 = Path.GetFileName(用户包含的头文件名 ).ToUpper();
                    Library lib = new Library(Path.GetDirectoryName(用户包含的头文件名));

                    if (!importToLibraryTable.ContainsKey(头文件名))
                    {
                        // The library is the folder that directly holds the header, which for a
                        // nested header is that subfolder.
                        importToLibraryTable.Add(头文件名, lib);
                    }
                }


            }
        }

        public List<string> getExtraImports()
        {
            return programImports;
        }

        public Dictionary<String, Library> getLibraries(string folder)
        {
            DirectoryInfo sourceFolder = new DirectoryInfo(folder);
            DirectoryInfo[] foldersArray = sourceFolder.GetDirectories();

            Dictionary<String, Library> libs = new Dictionary<String, Library>();

            // If there are no subdirs, return an empty dictionary
            if (foldersArray.Length == 0)
            {
                return new Dictionary<String, Library>();
            }

            foreach( DirectoryInfo subFolder in foldersArray){

                try
                {
                    Library l = new Library(subFolder);
                    if (l != null)
                        libs.Add(subFolder.Name.ToUpper(), l);
                }
                catch { }
            }
            return libs;
        }


        private List<string> programImports;
        private List<string> codeFolderImports;
        private List<string> prototypes;
        private string program;

        private Dictionary<String, Library> importToLibraryTable;


        /** Number of extra lines added. */
        public int prototypeCount = 0;
        /** Number of header code lines added (#include etc.). */
        public int headerCount = 1;

        /// <summary>
        /// Library folders are scanned from disk every time a preprocessor is created.
        /// </summary>
        public PdePreprocessor()
        {
            搜索库();
        }

        #region process Imports

        public Library importToLibraryTableget(string header)
        {
            if (importToLibraryTable.ContainsKey(header))
            {
                return importToLibraryTable[header];
            }
            return null;
        }

        /** Scans the program for imports and prototypes; returns the number of header and prototype lines. */
        public int writePrefix(String program)
        {
            // The added newline lets a final // comment end before the text is scrubbed.
            program += "\r\n";
            program = scrubComments(program);

            programImports = new List<string>();
            搜索需要用到的头文件(program);

            codeFolderImports = new List<string>();

            prototypes = Prototypes(program);
            prototypeCount = prototypes.Count;

            this.program = program;
            // headerCount starts at 1, so a program with 3 prototypes returns 4.
            return headerCount + prototypeCount;
        }

        private void 搜索需要用到的头文件(String 程序代码)
        {
            Regex re = new Regex("^\\s*#include\\s*[<\"](\\S+)[\">]",
                RegexOptions.IgnoreCase | RegexOptions.Multiline);
            for (Match m = re.Match(程序代码); m.Success; m = m.NextMatch())
            {
                String header = m.Groups[1].Value.ToUpper().Trim();

                // Remove path!
                header = Path.GetFileName(header);

                // Each header is followed only once per scan, which also stops endless recursion
                // when headers include each other.
                if (!programImports.Contains(header))
                {
                    programImports.Add(header);
                    Library l = importToLibraryTableget(header.ToUpper());

                    if (l != null)
                    {
                        string 头文件 = l.库路径() + "\\" + header;
                        if (!File.Exists(头文件))
                            return;
                        String 程序代码2 = File.ReadAllText(头文件);

                        // The library header is scanned as read from disk, without scrubComments
                        // being applied.
                        搜索需要用到的头文件(程序代码2);
                    }
                }
            }
        }

        #endregion

        #region process prototypes
        static private string substituteUnicode(string program)
        {
            // check for non-ascii chars (these will be/must be in unicode format

            char[] c = program.ToCharArray();
            int unicodeCount = 0;
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] > 127) unicodeCount++;
            }
            if (unicodeCount != 0)
            {
                int index = 0;
                char[] c2 = new char[c.Length + unicodeCount * 5]; // 6 chars per
                for (int i = 0; i < c.Length; i++)
                {
                    if (c[i] < 128)
                    {
                        c2[index++] = c[i];
                    }
                    else if (c[i] == 160)   // unicode for non-breaking space
                    {
                        c2[index++] = ' ';
                    }
                    else
                    {
                        int unicode = c[i];
                        c2[index++] = '\\';
                        c2[index++] = 'u';
                        char[] unicodeChars = unicode.ToString("X").ToCharArray();  // hex for adds 0s
                        for (int a = 0; a < 4 - unicodeChars.Length; a++) c2[index++] = '0';
                        Array.Copy(unicodeChars, 0, c2, index, unicodeChars.Length);
                        index += unicodeChars.Length;
                    }
                }
                program = new string(c2, 0, index);
            }
            return program;
        }


        /** 处理原型 */
        public List<String> Prototypes(String @in)
        {
            // Collapse all braces for only top level statements.
            @in = collapseBraces(strip(@in));

            // Match semi-colon "forward declarations".
            Regex reg1 = new Regex(@"[\w\[\]\*]+\s+[&\[\]\*\w\s]+\([&,\[\]\*\w\s]*\)(?=\s*;)");
            Regex reg2 = new Regex(@"[\w\[\]\*]+\s+[&\[\]\*\w\s]+\([&,\[\]\*\w\s]*\)(?=\s*\{)");

            List<String> noImplList = new List<String>();

            // Add all forward declarations
            Match matcher = reg1.Match(@in);
            for (; matcher.Success; matcher = matcher.NextMatch())
            {
                noImplList.Add(matcher.Value+";");
            }

            List<String> allProto = new List<String>();
            // Get all implemented methods as prototypes
            for (Match m = reg2.Match(@in); m.Success; m = m.NextMatch())
            {
                allProto.Add(m.Value+";");

                // Definitions go into noImplList without a semicolon while allProto entries have
                // one, so the loop below removes only those prototypes that exactly match a ";"
                // forward declaration. For example, "void f()" is dropped when "void f();" already
                // exists.
                noImplList.Add(m.Value);
            }

            // remove prototypes that are already declared

            for (int i = allProto.Count - 1; i >= 0; i--)
            {
                for (int j = 0; j < noImplList.Count; j++)
                {
                    if (allProto[i].Equals(noImplList[j]))
                    {
                        allProto.RemoveAt(i);
                        break;
                    }
                }
            }
            return allProto;
        }
        #endregion

        /**
        字符串中包含不以换行结尾的字符(如; \n)
         */
        public String strip(String @in)
        {
            String is_something = "('.')";
            // match escaped quote
            is_something += "|('\\\\\"')";
            // any double quoted string 
            is_something += "|(\"(?:[^\"\\\\]|\\\\.)*\")";
            // `//' or slash-star comments
            is_something += "|(//.*?$)|(/\\*[^*]*(?:\\*(?!/)[^*]*)*\\*/)";
            // preprocessor directives
            is_something += "|(^\\s*#.*?$)";


            String returned = @in;

            Regex reg = new Regex(is_something, RegexOptions.Multiline | RegexOptions.Singleline);



            for (Match m = reg.Match(returned); m.Success; m = m.NextMatch())
            {
                int a = m.Index;
                int b = m.Length;
                String compose = composeReplacementString(new StringBuilder(returned.Substring(a, b)));
                returned = returned.Remove(a, b).Insert(a, compose);
            }

            return returned;
        }

        /** Function determining how to compose the replacement-string. */
        private String composeReplacementString(StringBuilder sb)
        {
            // Only CR and LF are kept, so offsets and line numbers stay the same after blanking.
            for (int i = 0; i < sb.Length; i++)
            {
                if ((sb[i] != '\n') & (sb[i] != '\r'))
                {
                    sb[i] = ' ';
                }
            }
            return sb.ToString();
        }

        /** Remove all blocks except top-level. */
        private String collapseBraces(String @in)
        {
            // Keeps top-level text and each opening brace; the closing brace starts the next kept
            // segment. "void f(){ x; } int y;" becomes "void f(){} int y;".
            StringBuilder sb = new StringBuilder();
            int level = 0;
            int startString = 0;

            for (int i = 0; i < @in.Length; i++)
            {
                if (@in[i] == '{')
                {
                    if (level == 0)
                    {
                        sb.Append(@in.Substring(startString, i + 1 - startString));
                    }
                    level++;
                }
                if (@in[i] == '}')
                {
                    level--;

                    if (level == 0)
                    {
                        startString = i;
                    }
                }
            }

            sb.Append(@in.Substring(startString));

            return sb.ToString();
        }

        #region process Comments

        public String scrubComments(String what)
        {
            // Comment characters are overwritten with spaces in place while line breaks are kept,
            // so the text keeps its length and line numbering.
            char[] p = what.ToCharArray();

            // track whether we're inside a string or not
            int index = 0;
            var insideString = false;

            while (index < p.Length)
            {

                if (isStartOrEndOfString(p, index))
                {
                    insideString = !insideString;
                }

                // 处理单行注释
                if (!insideString && p[index] == '/' && index < p.Length - 1 && p[index + 1] == '/')
                {
                    p[index++] = ' ';
                    p[index++] = ' ';

                    while (index < p.Length && (p[index] != '\n') && p[index] != '\r')
                    {
                        p[index++] = ' ';
                    }

                }
                else //  处理多行注释
                    if (!insideString && p[index] == '/' && (index < p.Length - 1) && (p[index + 1] == '*'))
                    {
                        p[index++] = ' ';
                        p[index++] = ' ';
                        bool endOfComment = false;
                        // The loop stops one character early so that p[index + 1] is always in
                        // range.
                        while (index < p.Length - 1)
                        {
                            if (p[index] == '*' && p[index + 1] == '/')
                            {
                                p[index++] = ' ';
                                p[index++] = ' ';
                                endOfComment = true;
                                break;
                            }

                            if ((p[index] != '\n') && p[index] != '\r')
                            {
                                p[index] = ' ';
                            }
                            index++;
                        }


                        if (endOfComment == false)
                        {
                            // An unterminated block comment throws here; 预处理 replaces this with
                            // its own output-folder message.
                            throw new Exception("Missing the */ from the end of a /* comment */");
                        }

                    }
                    else
                    {
                        index++;
                    }
            }

            return new string(p);
        }


        private bool isStartOrEndOfString(char[] p, int index)
        {
            // For example: /<START>I must not /* <END>printf("/*");
            // or /<START>I must not /* " <END>printf("*/");

            // For example: printf(" \\");
            // or: printf(" \\/*");
            // or: printf(" \\ /*");

            if (p[index] != '\"')
            {
                // Is not a quote.
                return false;
            }
            else if (index == 0)
            {
                // This is the first character of the program.
                return true;
            }
            else if (p[index - 1] == '\\' && (index < 2 || p[index - 2] != '\\'))
            {
                // Quote is escaped! Means that the string has not begun..

                return false;
            }
            else if ((index - 2 >= 0) && (p[index - 2] == '\\'))
            {
                return true;
            }
            else
            {
                return true;
            }

        }
        #endregion


        internal void write(string p)
        {
            string output = writeProgram(program, prototypes);

            File.WriteAllText(p, output,Encoding.GetEncoding( "GB2312" ));
        }

        #region write method
        /**
         * Builds the final program text: the leading part of the program, the
         * Arduino.h include, the prototypes, a #line directive and the rest of
         * the program.
         *
         * @param program
         *            The program text
         * @param prototypes
         *            From Preprocessor.writePrefix()
         * @return The composed program text.
         */
        protected string writeProgram(string program, List<String> prototypes)
        {
            /* First we need to get the index where the original program begins. */
            StringBuilder 程序代码 = new StringBuilder();
            // Leading whitespace, comments and directives are copied first, so the Arduino.h
            // include and the prototypes follow the sketch's own leading includes.
            int index = firstStatement(program);

            // 拷贝代码块
            程序代码.Append(program.Substring(0, index));
            程序代码.Append("#include \"Arduino.h\"\r\n");
            //Add prototypes
            for (int i=0; i<prototypes.Count; i++)
            {
                程序代码.Append(prototypes[i]+"\r\n");
            }

            // 增加行标识
            string[] rows=program.Substring(0, index).Split(new char[]{'\n'});
            // One more row than the prefix has line breaks: the line on which the rest begins.
            程序代码.AppendLine("#line " + rows.Length);

            // Add rest of the program!
            程序代码.Append(program.Substring( index));

            return 程序代码.ToString();
        }

        /** 
        * Given a string, return the index of the first character that's
        * not a whitespace, a comment or a preprocessor directive.
        */
        public int firstStatement(String @in)
        {
            // Find all whitespaces, comments and macros.
            String is_something = "\\s+";
            // `//' or slash-star comments.
            is_something += "|(/\\*[^*]*(?:\\*(?!/)[^*]*)*\\*/)|(//.*?$)";
            // Preprocessor directives.
            is_something += "|(#(?:\\\\\\n|.)*)";

            // Multiline lets $ end a // comment at the line break. Without Singleline, "." does
            // not cross a newline, so a directive continues only over a backslash followed by LF.
            Regex pattern = new Regex(is_something, RegexOptions.Multiline);
            Match matcher = pattern.Match(@in);

            // 从开头开始
            int expectedMatchStart = 0;
            // Loop until matches are end.
            for (; matcher.Success; matcher = matcher.NextMatch())
            {
                int mstart = matcher.Index;
                int mend = matcher.Index + matcher.Length;

                // Break when current match is not following last match.
                if (!(mstart == expectedMatchStart))
                    break;

                // Next expected match begins where the last one ended.
                expectedMatchStart = mend;
            }

            return expectedMatchStart;

        }
        #endregion
    }
}
