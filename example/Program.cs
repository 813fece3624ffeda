// Example host: does the part of 1C:Enterprise, which is not here. It creates the component's wrapper,
// reads commands "Method arg1 arg2 ..." from standard input, one a line, calls each method late-bound
// (as 1C does through COM) and prints what it returns.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BraroLin.TSC.Components.WrappersFor1C;

static class Program
{
    static void Main()
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        using (var component = new LabelPrinterComponentWrapperFor1C())
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                var args = words.Skip(1).Select(ToArgument).ToArray();
                try
                {
                    var result = component.GetType().InvokeMember(words[0], BindingFlags.InvokeMethod, null, component, args);
                    var items = result as object[];
                    Console.WriteLine(items != null ? "[" + string.Join(", ", items) + "]" : Convert.ToString(result));
                }
                catch (MissingMethodException e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }
    }

    static object ToArgument(string word)
    {
        int number;
        if (int.TryParse(word, out number))
        {
            return number;
        }

        return word.StartsWith("@") ? File.ReadAllText(word.Substring(1)) : word;
    }
}
