/*
 * Runs the GenerateXSLTBatch tool through dotnet and LoadXSLTDLL under mono, with the stubs folder
 * first on PATH, and checks their console output and the files they leave. Sample copies the
 * stylesheets and runs generation once; its folder is shared by two tests.
 */
using System.Diagnostics;
using Xunit;

// Starts the programs as the README does, on temporary copies of the sample files.
public class ProgramTests
{
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    /// <summary>
    /// Lazy, so generation runs once however many tests read it; the load test adds files only to
    /// the top folder, leaving XSLT_TEST as the generation test expects.
    /// </summary>
    static readonly Lazy<(string Folder, string Output)> Sample = new(() =>
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(folder + "/XSLT_TEST");
        foreach (string file in Directory.GetFiles(Root + "/LoadXSLTDLL/XSLT_TEST", "*.xslt"))
            File.Copy(file, folder + "/XSLT_TEST/" + Path.GetFileName(file));
        // The folder argument keeps its trailing slash, as the tool is given it.
        return (folder, Generate(folder + "/XSLT_TEST/", "MyXSLT.dll"));
    });

    static string Run(string folder, string program, params string[] args)
    {
        var start = new ProcessStartInfo(program, args) { WorkingDirectory = folder, RedirectStandardOutput = true };
        // Entries are joined with ':', so this PATH form assumes a Unix-style host.
        start.Environment["PATH"] = Root + "/stubs:" + start.Environment["PATH"];
        using Process process = Process.Start(start)!;
        // Output is read to the end before waiting, so a full pipe cannot stall the child.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    static string Generate(params string[] args) =>
        Run(Path.GetTempPath(), "dotnet", [Root + "/GenerateXSLTBatch/bin/Debug/net10.0/GenerateXSLTBatch.dll", .. args]);

    [Fact]
    public void GenerateXSLTBatchLeavesTheNamedDllAlone()
    {
        var (folder, output) = Sample.Value;
        foreach (string step in new[] { "Clean up all DLLs...", "Compiling XSLT files...",
            "Merging all the compiled XSLT DLL files...", "CleanUp all unused DLLs..." })
            Assert.Contains(step, output);
        // Besides the copied stylesheets, MyXSLT.dll must be the only file left.
        Assert.Equal(new[] { "MyXSLT.dll" }, Directory.GetFiles(folder + "/XSLT_TEST")
            .Select(Path.GetFileName).Where(name => !name!.EndsWith(".xslt")));
    }

    [Fact]
    public void LoadXSLTDLLWritesBothDiscounts()
    {
        string folder = Sample.Value.Folder;
        // LoadXSLTDLL runs in this folder, so the DLL and books.xml sit beside the exe.
        File.Copy(folder + "/XSLT_TEST/MyXSLT.dll", folder + "/MyXSLT.dll");
        File.Copy(Root + "/LoadXSLTDLL/bin/Debug/net48/LoadXSLTDLL.exe", folder + "/LoadXSLTDLL.exe");
        File.Copy(Root + "/LoadXSLTDLL/books.xml", folder + "/books.xml");
        Run(folder, "mono", "LoadXSLTDLL.exe");
        string html20 = File.ReadAllText(folder + "/20Per_discount_books.html");
        string html10 = File.ReadAllText(folder + "/10Per_discount_books.html");
        foreach (string price in new[] { "7.19", "9.59", "7.99" }) Assert.Contains($"<td>{price}</td>", html20);
        foreach (string price in new[] { "8.09", "10.79", "8.99" }) Assert.Contains($"<td>{price}</td>", html10);
    }

    [Fact]
    public void GenerateXSLTBatchChecksItsInput()
    {
        string folder = Directory.CreateTempSubdirectory().FullName + "/";
        // One argument instead of two.
        Assert.StartsWith("Run the tool with 2 arguments.", Generate(folder));
        // The folder does not exist, then the name lacks ".dll".
        Assert.Contains("is mismatch", Generate(folder + "missing/", "Bad.dll"));
        Assert.Contains("is mismatch", Generate(folder, "Bad"));
        // An unknown xsl element makes compilation fail.
        File.WriteAllText(folder + "Bad.xslt", "<xsl:stylesheet version=\"1.0\" " +
            "xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:bogus/></xsl:stylesheet>");
        Assert.Contains("Failed", Generate(folder, "Bad.dll"));
    }
}
