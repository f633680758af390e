// Stand-in for Melmevo.Utilities' ExceptionSerialization: writes an exception, its data and its inner exceptions as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Melmevo.Utilities
{
    public class ExceptionSerialization : ILogProvider
    {
        public string Describe(Exception exception)
        {
            var text = new StringBuilder();
            Append(text, exception, 0);
            return text.ToString();
        }

        private static void Append(StringBuilder text, Exception exception, int depth)
        {
            var indent = new string(' ', depth * 2);
            text.AppendLine($"{indent}{exception.GetType().FullName}: {exception.Message}");
            foreach (DictionaryEntry entry in exception.Data)
            {
                text.AppendLine($"{indent}  [{entry.Key}] = {entry.Value}");
            }
            if (exception.StackTrace != null)
            {
                text.AppendLine(exception.StackTrace);
            }
            IEnumerable<Exception> inner = exception is AggregateException aggregate ? aggregate.InnerExceptions : new[] { exception.InnerException };
            foreach (var innerException in inner.Where(e => e != null))
            {
                Append(text, innerException, depth + 1);
            }
        }
    }
}
