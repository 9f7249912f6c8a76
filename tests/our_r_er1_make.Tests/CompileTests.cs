/*
 * Unit tests for the build helpers: the sketch preprocessor that turns includes into the libraries
 * to build, the settings read from platform.txt, the command split out of a recipe, the source
 * file search and the library folder layout. Each test makes its own folders and files through the
 * 测试目录 helpers, then checks only what the public methods return or write. The PdePreprocessor
 * tests also write headers under the real library folders beside the running exe.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using our_r_er1_make;
using our_r_er1_make.Compile;

static class 测试目录
{
    /// <summary>
    /// Each call makes a new folder under the system temp path, named with a 32-digit GUID without
    /// hyphens, so tests never share files. The folder is not deleted afterwards.
    /// </summary>
    public static string 新目录()
    {
        string dir = Path.Combine(Path.GetTempPath(), "er1_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static void 写(string file, string text = "")
    {
        // File.WriteAllText needs the parent folder to exist. The default text gives an empty
        // file.
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
    }
}

/// <summary>-relib: which libraries get built. Header names are upper case, as the code opens them.</summary>
public class PdePreprocessorTests
{
    /// <summary>
    /// xUnit runs this before every test. Robot's SYSTEM.H includes SERVO.H, and WIRE.H is placed
    /// in both the user and the system libraries so that the precedence test has a clash.
    /// </summary>
    public PdePreprocessorTests()
    {
        测试目录.写(common.用户库路径 + @"\Robot\SYSTEM.H", "#include <SERVO.H>\r\n");
        测试目录.写(common.用户库路径 + @"\Robot\WIRE.H");
        测试目录.写(common.系统库路径 + @"libraries\Servo\SERVO.H");
        测试目录.写(common.系统库路径 + @"libraries\Wire\WIRE.H");
    }

    [Fact]
    public void SYSTEM_h引出要编译的库()
    {
        PdePreprocessor pre = new PdePreprocessor();
        pre.writePrefix("#include <SYSTEM.h>\r\n");

        // The sketch writes SYSTEM.h, yet upper-case names come back. SERVO.H follows because the
        // include inside Robot's SYSTEM.H is followed too.
        Assert.Equal(new[] { "SYSTEM.H", "SERVO.H" }, pre.getExtraImports());
        Assert.Equal("Robot", pre.importToLibraryTableget("SYSTEM.H").库名);
        Assert.Equal("Servo", pre.importToLibraryTableget("SERVO.H").库名);
    }

    [Fact]
    public void 注释中的include不收集_未结束的注释抛出()
    {
        PdePreprocessor pre = new PdePreprocessor();
        pre.writePrefix("// #include <SERVO.h>\r\n/* #include <WIRE.h> */\r\n");

        Assert.Empty(pre.getExtraImports());
        // Assert.Throws matches the exact type, so the preprocessor must throw a plain Exception
        // when a block comment is never closed.
        Assert.Throws<Exception>(() => pre.writePrefix("/* #include <SYSTEM.h>\r\n"));
    }

    [Fact]
    public void 用户库优先于系统库()
    {
        // WIRE.H exists in Robot and in the system Wire folder, and Robot wins.
        Assert.Equal("Robot", new PdePreprocessor().importToLibraryTableget("WIRE.H").库名);
    }

    [Fact]
    public void 字符串中的括号不影响原型()
    {
        // The quoted brace must not close f's body. Each prototype is the signature followed by a
        // semicolon.
        Assert.Equal(new[] { "void f();", "int g(int a);" },
            new PdePreprocessor().Prototypes("void f() { p(\"{\"); }\r\nint g(int a) { return a; }\r\n"));
    }

    [Fact]
    public void 写出的程序以line标明原来的行号()
    {
        string file = Path.Combine(测试目录.新目录(), "sketch.cpp");
        PdePreprocessor pre = new PdePreprocessor();

        pre.writePrefix("void setup() {}\r\n");
        pre.write(file);
        Assert.Contains("#line 1", File.ReadAllText(file));

        pre.writePrefix("#include <a.h>\r\n#include <b.h>\r\nvoid setup() {}\r\n");
        pre.write(file);
        Assert.Contains("#line 3", File.ReadAllText(file));
    }
}

/// <summary>-relib: build settings from platform.txt and the compiler command made from them.</summary>
public class PreferencesMapTests
{
    [Fact]
    public void 读取platform_txt并加入固定设置()
    {
        string dir = 测试目录.新目录();
        // The comment line, the blank line and the line without '=' are dropped. "-c -DX=1" keeps
        // everything after the first '='.
        File.WriteAllText(Path.Combine(dir, "platform.txt"),
            "# name=comment\n\nname=Arduino SAM\nno equals sign\ncompiler.c.flags=-c -DX=1\nbuild.extra_flags=-DOLD\n");

        PreferencesMap prefs = new PreferencesMap(dir);

        Assert.Equal("Arduino SAM", prefs["name"]);
        Assert.Equal("-c -DX=1", prefs["compiler.c.flags"]);
        Assert.DoesNotContain(prefs.Keys, k => k.StartsWith("#") || k.StartsWith("no equals"));
        Assert.Equal(common.系统库路径 + "cores\\arduino", prefs["build.core.path"]);
        // The fixed setting replaces the build.extra_flags value read from the file.
        Assert.Equal("-D__SAM3X8E__ -mthumb {build.usb_flags}", prefs["build.extra_flags"]);
    }

    [Fact]
    public void 没有platform_txt为空_重复的键抛出()
    {
        // A folder without platform.txt gives an empty map.
        Assert.Empty(new PreferencesMap(测试目录.新目录()));

        string dir = 测试目录.新目录();
        File.WriteAllText(Path.Combine(dir, "platform.txt"), "a=1\na=2\n");
        // The same key twice makes construction throw ArgumentException.
        Assert.Throws<ArgumentException>(() => new PreferencesMap(dir));
    }

    [Fact]
    public void 编译命令由配方替换拆分而成()
    {
        string dir = 测试目录.新目录();
        File.WriteAllText(Path.Combine(dir, "platform.txt"),
            "build.usb_flags=-DUSB_VID={build.vid}\n" +
            "compiler.path={runtime.ide.path}\\BuildTool\\bin\\\n" +
            "recipe.c.o.pattern=\"{compiler.path}arm-none-eabi-gcc\" -c {build.extra_flags} \"{source_file}\" -o \"{object_file}\"\n");
        PreferencesMap prefs = new PreferencesMap(dir);
        prefs["source_file"] = @"C:\My Robot\a.c";
        prefs["object_file"] = @"C:\temp\a.c.o";

        // Substitution is nested: build.extra_flags brings in {build.usb_flags}, which brings in
        // {build.vid}, set only by the fixed settings. Backslashes become slashes. A quoted part
        // stays one argument even with a space, as in "C:/My Robot/a.c".
        Assert.Equal(new[] { common.程序所在路径.Replace('\\', '/') + "/BuildTool/bin/arm-none-eabi-gcc", "-c",
                "-D__SAM3X8E__", "-mthumb", "-DUSB_VID=0x2341", "C:/My Robot/a.c", "-o", "C:/temp/a.c.o" },
            StringReplacer.formatAndSplit(prefs["recipe.c.o.pattern"], prefs, true));
        // A quote that is never closed throws.
        Assert.Throws<Exception>(() => StringReplacer.formatAndSplit("\"{source_file} -c", prefs, true));
    }
}

/// <summary>-relib: which sources get compiled, and how a library folder is laid out.</summary>
public class 源文件与库Tests
{
    [Fact]
    public void 按扩展名找源文件_不分大小写_包括子文件夹()
    {
        string dir = 测试目录.新目录();
        foreach (string f in new[] { "a.S", "b.s", "c.c", "e.h", "f.cpp", Path.Combine("sub", "d.CPP") })
            测试目录.写(Path.Combine(dir, f));

        // The extension is given without the dot and matches ignoring case, so "S" finds a.S and
        // b.s. d.CPP in the subfolder is found even though false is passed.
        Func<string, string[]> 找 = ext => Compile.FindFilesInFolder(dir, ext, false).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        Assert.Equal(new[] { "a.S", "b.s" }, 找("S"));
        Assert.Equal(new[] { "c.c" }, 找("C"));
        Assert.Equal(new[] { "d.CPP", "f.cpp" }, 找("CPP"));
        // A missing folder, or a path to a file, gives an empty result, not an exception.
        Assert.Empty(Compile.FindFilesInFolder(Path.Combine(dir, "none"), "C", false));
        Assert.Empty(Compile.FindFilesInFolder(Path.Combine(dir, "c.c"), "C", false));
    }

    [Fact]
    public void 没有library_properties的库以文件夹命名()
    {
        string dir = Path.Combine(测试目录.新目录(), "Robot");
        Directory.CreateDirectory(dir);

        Library lib = new Library(dir);

        Assert.Equal("Robot", lib.库名);
        Assert.Equal(new DirectoryInfo(dir).FullName, lib.库路径());
        Assert.False(lib.useRecursion);
    }

    [Fact]
    public void 有library_properties时arch文件夹抛出()
    {
        string dir = 测试目录.新目录();
        测试目录.写(Path.Combine(dir, "library.properties"), "name=Robot\n");
        Directory.CreateDirectory(Path.Combine(dir, "arch"));

        // Once library.properties exists, an "arch" folder makes construction throw IOException.
        Assert.Throws<IOException>(() => new Library(dir));
    }

    [Fact]
    public void 有library_properties和src文件夹的库递归编译src_按architectures判断()
    {
        string dir = 测试目录.新目录();
        测试目录.写(Path.Combine(dir, "library.properties"), "name=Robot\narchitectures=sam, avr\n");
        Directory.CreateDirectory(Path.Combine(dir, "src"));

        Library lib = new Library(dir);

        Assert.True(lib.useRecursion);
        // With src present, the library path points at src and its files are searched recursively.
        // The architectures list "sam, avr" is split on commas with the spaces trimmed.
        Assert.Equal(Path.Combine(new DirectoryInfo(dir).FullName, "src"), lib.库路径());
        Assert.True(lib.supportsArchitecture("avr"));
        Assert.False(lib.supportsArchitecture("x86"));
    }
}
