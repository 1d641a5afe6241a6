// Stand-in for the Windows SDK's XSLT compiler xsltc.exe, taking only what XSLT.bat passes:
// /settings:script+, the stylesheet files and /out:NAME.dll. It writes NAME.dll in the current
// folder, one public class per stylesheet named after its file, and the msxsl:script blocks
// into NAME_ScriptN.dll. Runs under Mono.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml;
using System.Xml.Xsl;

namespace xsltc
{
    class Program
    {
        static int Main(string[] args)
        {
            string outName = null;
            XsltSettings settings = XsltSettings.Default;
            List<string> files = new List<string>();
            foreach (string arg in args)
            {
                // Any argument other than /out: and exactly /settings:script+ is taken as a
                // stylesheet here, while the real xsltc also accepts options such as /class: and
                // /debug.
                if (arg.StartsWith("/out:")) outName = arg.Substring(5);
                else if (arg == "/settings:script+") settings = new XsltSettings(false, true);
                else files.Add(arg);
            }
            string name = Path.GetFileNameWithoutExtension(outName);
            AssemblyBuilder asm = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name),
                AssemblyBuilderAccess.Save, Directory.GetCurrentDirectory());
            ModuleBuilder module = asm.DefineDynamicModule(name, outName);
            try
            {
                for (int i = 0; i < files.Count; i++)
                {
                    TypeBuilder type = module.DefineType(Path.GetFileNameWithoutExtension(files[i]),
                        TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
                    CompilerErrorCollection errors;
                    using (XmlReader reader = XmlReader.Create(files[i]))
                        errors = XslCompiledTransform.CompileToType(reader, settings, new XmlUrlResolver(),
                            false, type, Path.GetFullPath(name + "_Script" + (i + 1) + ".dll"));
                    if (errors.HasErrors)
                    {
                        foreach (CompilerError error in errors) Console.WriteLine(error);
                        return 1;
                    }
                }
                asm.Save(outName);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
