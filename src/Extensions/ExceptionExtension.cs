/*
 * Flattens an exception and its chain of inner exceptions into one string, with each message
 * followed directly by its stack trace and the entries joined with " ==>".
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ClasseBiblioteca.Extensions
{
    static class ExceptionExtension
    {
        public static string GetAllMessages(this Exception exp)
        {
            StringBuilder textoDeEntrada = new StringBuilder();
            List<string> textoDeSaida = new List<string>();
            Exception innerException = exp;
            int i = 0;
            do
            {
                // Exceptions with an empty message are skipped and do not use up a number. For
                // example, outer "A", an empty middle and inner "C" give "Exception 0:A…" and
                // "Exception 1:C…".
                if (!string.IsNullOrEmpty(innerException.Message))
                {
                    textoDeEntrada.AppendFormat(@"Exception {0}:", i);
                    textoDeEntrada.Append(innerException.Message);
                    textoDeEntrada.Append(innerException.StackTrace);
                    textoDeSaida.Add(textoDeEntrada.ToString());
                    textoDeEntrada.Clear();
                    i++;
                }
                innerException = innerException.InnerException;
            } while (innerException != null);
            return string.Join(" ==>", textoDeSaida.ToArray());
        }
    }
}
