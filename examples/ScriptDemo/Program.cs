/*
 * Fills a valuation item's finished width and height, KaiCount and SuitCount from the arguments,
 * and prices it with the 印刷 script through Paprint.PrintScript. It then prints the price rounded
 * to two places, followed by the log lines and error texts the call left behind.
 */
using System;
using Paprint7_Logic;

namespace ScriptDemo
{
    static class Program
    {
        //ScriptDemo.exe WIDTH HEIGHT KAICOUNT SUITCOUNT [PRICE]: does the host's part for one valuation item
        static void Main(string[] args)
        {
            ValuationItem item = new ValuationItem { SuitCount = int.Parse(args[3]) };
            item.modPaperSize.FinishWidth = double.Parse(args[0]);
            item.modPaperSize.FinishHeight = double.Parse(args[1]);
            item.modPaperSize.KaiCount = int.Parse(args[2]);
            ScriptParamQuery query = new ScriptParamQuery { script = new Script { Name = "印刷" } };
            if (args.Length > 4)
            {
                // Without a fifth argument no 单价 parameter is set. The tests show the price then
                // still comes out non-zero and an error text is recorded.
                query.script.Params["单价"] = double.Parse(args[4]);
            }
            Console.WriteLine(Math.Round(new ScriptDLL.Paprint().PrintScript(item, query), 2));
            // Loger is static, so its lines build up across calls within the same process.
            Valuation.Loger.Lines.ForEach(Console.WriteLine);
            query.ErrorTexts.ForEach(Console.WriteLine);
        }
    }
}
