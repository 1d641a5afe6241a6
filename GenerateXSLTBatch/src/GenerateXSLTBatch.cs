/*
 * Compiles every .xslt file under a folder into one assembly by writing and running two batch
 * files: one calls xsltc.exe from this program's own folder, the other calls ILMerge.exe to merge
 * the DLLs into the named output. Main checks the two arguments and deletes the folder's existing
 * DLLs. It then compiles, merges, and finally deletes every DLL except the output, plus all .pdb
 * and .bat files. The order matters because the merge list is built from whatever DLLs are in the
 * folder at that moment. Any failure is caught in Main and only its message is printed.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Diagnostics;

namespace GenerateXSLTBatch
{
    class GenerateXSLTBatch
    {
        /// <summary>
        /// Expects exactly two arguments: the XSLT folder and the output DLL name. Any other count
        /// prints usage and exits.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Run the tool with 2 arguments. \nFor example\n\t CompileXSLT.exe C:\\XSLT_TEST\\ XSLTDLL.dll");
                return;
            }
            string path = args[0];
            string dllName = args[1];
            bool isValidInput = ValidateInput(path, dllName);
            if (!isValidInput)
            {
                Console.WriteLine("XSLT Path or DLL naming convension is mismatch. \nRun the tool with 2 arguments. \nFor example\n\t CompileXSLT.exe C:\\XSLT_TEST\\ XSLTDLL.dll");
                return;
            }
            string batName = "XSLT.bat";
            string exeBatName = "DLL.bat";
            try
            {
                string currentPath = GetCurrentAssemblyPath();
                string xsltcPath = currentPath + @"\xsltc.exe";
                string iLMergePath = currentPath + @"\ILMerge.exe";
                Console.WriteLine("Clean up all DLLs...");
                // An empty exceptDLL matches no file name, so every top-level DLL is removed. This
                // keeps stale DLLs out of the merge list built later.
                CleanUpDLLsExceptOne(path, "", "*.dll");

                Console.WriteLine("Compiling XSLT files...");
                StreamWriter tempFile = File.CreateText(path + @"\" + batName);
                StringBuilder sbLine = new StringBuilder(Quote(xsltcPath));
                sbLine.Append(@" /settings:script+");
                sbLine = ConstructCommandLine(path, sbLine, "*.xslt");
                sbLine.Append(@" /out:" + Quote(dllName) + " ");
                tempFile.WriteLine(sbLine.ToString());
                tempFile.Close();
                FileInfo fileInfo = new FileInfo(path + @"\" + batName);
                // The folder is the working directory, so the bare file names written into the
                // batch line resolve there. This call blocks until the batch finishes.
                ExecCommand(fileInfo.DirectoryName, fileInfo.FullName, "");

                Console.WriteLine("Merging all the compiled XSLT DLL files...");
                StreamWriter exeBatFile = File.CreateText(path + @"\" + exeBatName);
                StringBuilder sbDLLLine = new StringBuilder(Quote(iLMergePath));
                sbDLLLine.Append(@" /out:" + Quote(dllName) + " ");
                // The DLL list is read only after xsltc has finished, so it contains the DLLs that
                // step just produced.
                sbDLLLine = ConstructCommandLine(path, sbDLLLine, "*.dll");
                exeBatFile.WriteLine(sbDLLLine.ToString());
                exeBatFile.Close();
                fileInfo = new FileInfo(path + @"\" + exeBatName);
                ExecCommand(fileInfo.DirectoryName, fileInfo.FullName, "");

                Console.WriteLine("CleanUp all unused DLLs...");
                // Keeps only the merged output, matched by name without regard to case.
                CleanUpDLLsExceptOne(path, dllName, "*.dll");
                CleanUpDLLsExceptOne(path, "", "*.pdb");
                CleanUpDLLsExceptOne(path, "", "*.bat");
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private static bool ValidateInput(string path, string dllName)
        {
            DirectoryInfo di = new DirectoryInfo(path);
            if (!di.Exists) return false;
            // The check is a case-insensitive substring test, so "Out.dll" becomes "OUT.DLL" and
            // passes, and ".DLL" may appear anywhere in the name.
            string dll=dllName.Trim().ToUpper();
            if (!dll.Contains(".DLL")) return false;
            return true;
        }
        private static void CleanUpDLLsExceptOne(string dirPath,string exceptDLL, string pattern)
        {
            DirectoryInfo di = new DirectoryInfo(dirPath);
            FileInfo[] fInfos = di.GetFiles(pattern);
            for (int i = 0; i < fInfos.Length; i++ )
            {
                FileInfo fInfo = fInfos[i];
                // Both sides are upper-cased, so "xslt.DLL" matches an exceptDLL of "XSLT.dll".
                if(fInfo.Name.ToUpper() != exceptDLL.ToUpper())
                    fInfo.Delete();
            }
        }

        private static string GetCurrentAssemblyPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
        private static StringBuilder ConstructCommandLine(string path, 
            StringBuilder commandLine, string pattern)
        {            
            // Searches subfolders as well, but only each file's name, not its path, is appended.
            string[] arrFiles = Directory.GetFiles(path, pattern , SearchOption.AllDirectories);
            foreach (string file in arrFiles)
            {
                commandLine.Append(" " + Quote(Path.GetFileName(file)));
            }
            return commandLine;
        }

        //Quotes a value for a batch command line
        private static string Quote(string value)
        {
            if (value == null) return "\"\"";
            // Embedded double quotes are dropped and % is doubled so the batch interpreter does
            // not expand it. For example, 50%x becomes "50%%x".
            return "\"" + value.Replace("\"", "").Replace("%", "%%") + "\"";
        }

        //Helper for CreateProcess
        public static void ExecCommand(
            string workFolder, 
            string fileToExec, string commandLineParams)
        {
            //Executable execution
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.WorkingDirectory = workFolder;
                psi.FileName = fileToExec;
                psi.Arguments = commandLineParams;
                psi.CreateNoWindow = true;
                // Shell execute lets a .bat path be started directly as the process file.
                psi.UseShellExecute = true;
                Process process = Process.Start(psi);
                process.WaitForExit();
                int code = process.ExitCode;
                // Exit codes 0 and 2 count as success, and any other code throws.
                if (code != 0 && code != 2)
                {
                    throw new Exception("Failed");
                }
            }
            catch (Exception ex)
            {
                // Rethrows with only the message, which Main then prints.
                throw new Exception(ex.Message);
            }
        }
    }
}
