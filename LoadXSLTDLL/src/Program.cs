/*
 * Loads compiled stylesheet types from MyXSLT.dll beside the executable and runs each in turn
 * through one XslCompiledTransform, rendering books.xml into two HTML files.
 */
using System;
using System.Xml.Xsl;
using System.Reflection;

namespace LoadXSLTDLL
{
    class Program
    {
        static void Main(string[] args)
        {
            string dllName = AppDomain.CurrentDomain.BaseDirectory + "MyXSLT.dll";
            XslCompiledTransform xslt=new XslCompiledTransform();
            Assembly asm = Assembly.LoadFrom(dllName);
            Type type=GetXSLTType(asm,"MyTest1");
            // Each Load replaces the previously loaded stylesheet, so one transform object serves
            // both runs.
            xslt.Load(type);
            xslt.Transform("books.xml", "20Per_discount_books.html");
            type = GetXSLTType(asm, "MyTest2");
            xslt.Load(type);
            xslt.Transform("books.xml", "10Per_discount_books.html");
          
        }

        static Type GetXSLTType(Assembly asm,string xsltName)
        {
            Type[] types = asm.GetTypes();
            for (int i = 0; i < types.Length; i++)
            {
                Type t = types[i];
                // The match is exact and case-sensitive on the namespace-qualified name, and no
                // match yields null.
                if (t.FullName == xsltName)
                    return t;
            }
            return null;
        }
    }
}
