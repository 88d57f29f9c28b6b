/*
 * Builds log lines for PostSharp method interception. GetLogFrom writes the declaring type's full
 * name, the method name, the arguments serialized to JSON by GetJsonString and, when the call
 * threw, the chained messages from GetAllMessages. One shared JavaScriptSerializer, created once
 * in the static constructor with the largest allowed JSON length, serializes every argument.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.Script.Serialization;
using PostSharp.Aspects;

namespace ClasseBiblioteca.Extensions
{
    static class MethodExecutionArgsExtension
    {
        private static readonly JavaScriptSerializer _serializer;

        static MethodExecutionArgsExtension()
        {
            _serializer = new JavaScriptSerializer(){MaxJsonLength = Int32.MaxValue};
        }
        
        public static string GetJsonString(this MethodExecutionArgs args)
        {
            StringBuilder json = new StringBuilder();
            // With no arguments the result is an empty string, so the log reads "Type.Method() ".
            if (args.Arguments.Count > 0)
            {
                StringBuilder argJson;
                List<string> argsList = new List<string>();
                foreach (var arg in args.Arguments)
                {
                    argJson = new StringBuilder();
                    // Each argument is serialized on its own and the pieces are joined with ", ".
                    // For example, arguments 5 and "x" give 5, "x".
                    _serializer.Serialize(arg, argJson);
                    argsList.Add(argJson.ToString());
                }
                json.Append(string.Join(", ", argsList.ToArray()));
            }
            return json.ToString();
        }

        public static string GetLogFrom(this MethodExecutionArgs args)
        {
            StringBuilder log = new StringBuilder();
            log.Append(args.Method.DeclaringType.FullName);
            log.Append(@".");
            log.Append(args.Method.Name);
            log.Append(@"(");
            log.Append(args.GetJsonString());
            log.Append(@") ");
            if(args.Exception!=null)
                log.Append(args.Exception.GetAllMessages());
            
            return log.ToString();
        }
    }
}
