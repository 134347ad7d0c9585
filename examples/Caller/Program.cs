/*
 * Runs one method of FrameworkCom_Interface from the command line: the first argument names the
 * method, reflection finds it on the interface and invokes it on a new FrameworkCom_Class with
 * arguments built from the remaining words, and the result is printed.
 */
using System;
using System.Linq;
using System.Reflection;
using FrameworkCom;

namespace Caller
{
    /// <summary>
    /// Does the COM client's part: Caller.exe Method [args...] calls that method of FrameworkCom_Interface on a new
    /// FrameworkCom_Class, late-bound, and prints what it returns (each element of an array)
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Caller.exe <Method> [args...]");
                return 2;
            }

            FrameworkCom_Interface objCom = new FrameworkCom_Class();
            MethodInfo objMethod = typeof(FrameworkCom_Interface).GetMethod(args[0]);
            if (objMethod == null)
            {
                Console.WriteLine("no method " + args[0]);
                return 2;
            }

            ParameterInfo[] objParameters = objMethod.GetParameters();
            object[] objArguments = new object[objParameters.Length];
            for (int i = 0; i < objParameters.Length; i++)
            {
                // A string[] parameter takes every remaining word from its own position on, e.g.
                // Caller.exe GetMeterData a b passes {"a","b"}; a missing word falls back to the
                // declared default or "", and bool.Parse throws on anything but true or false.
                if (objParameters[i].ParameterType == typeof(string[]))
                    objArguments[i] = args.Skip(i + 1).ToArray();
                else if (i + 1 >= args.Length)
                    objArguments[i] = objParameters[i].HasDefaultValue ? objParameters[i].DefaultValue : "";
                else if (objParameters[i].ParameterType == typeof(bool))
                    objArguments[i] = bool.Parse(args[i + 1]);
                else
                    objArguments[i] = args[i + 1];
            }

            object objResult = objMethod.Invoke(objCom, objArguments);
            // Void methods return null from Invoke, so the ReturnType check keeps them from
            // printing a blank line.
            if (objResult is string[] strResults)
            {
                foreach (string strResult in strResults)
                    Console.WriteLine(strResult);
            }
            else if (objMethod.ReturnType != typeof(void))
            {
                Console.WriteLine(objResult);
            }
            return 0;
        }
    }
}
