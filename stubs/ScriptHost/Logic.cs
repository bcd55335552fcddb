// Stand-in for the host program's logic types (the program that loads ScriptDLL can't be had here):
// only the members that Paprint.cs uses, and what a caller needs to fill them in and read them back.
using System.Collections.Generic;
using Paprint7_Model;

namespace Paprint7_Logic
{
    public class ValuationLog
    {
        public List<string> Lines { get; } = new List<string>();

        public void Add(string line)
        {
            Lines.Add(line);
        }

        public void AddFormat(string format, params object[] args)
        {
            Lines.Add(string.Format(format, args));
        }
    }

    public class Valuation
    {
        public static ValuationLog Loger { get; } = new ValuationLog();
    }

    public class ValuationItem : ModValuationItem
    {
    }

    public class Script
    {
        public string Name { get; set; }
        public Dictionary<string, double> Params { get; } = new Dictionary<string, double>();
    }

    public class ScriptParamQuery
    {
        public Script script { get; set; }
        public List<string> ErrorTexts { get; } = new List<string>();

        //true, and the value, when the script has that parameter; else the value stays as it is
        public bool QueryValue(string name, ref double value)
        {
            if (!script.Params.ContainsKey(name))
            {
                return false;
            }
            value = script.Params[name];
            return true;
        }

        public void AddErrorText(string text)
        {
            ErrorTexts.Add(text);
        }
    }
}
