/*
 * Checks Paprint.PrintScript on a 200 by 100 item with KaiCount 4 and SuitCount 2. With 单价 0.001
 * it returns 184.8 and logs the inputs. Without 单价 it returns 314.16 and records one error text.
 * For an object that is not a ValuationItem it returns 0 and logs a message.
 */
using Paprint7_Logic;
using ScriptDLL;
using Xunit;

namespace Tests
{
    public class PaprintTests
    {
        [Fact]
        public void PrintScriptPricesValuationItems()
        {
            ValuationItem item = new ValuationItem { SuitCount = 2 };
            item.modPaperSize.FinishWidth = 200;
            item.modPaperSize.FinishHeight = 100;
            item.modPaperSize.KaiCount = 4;
            ScriptParamQuery query = new ScriptParamQuery { script = new Script { Name = "印刷" } };
            query.script.Params["单价"] = 0.001;

            // The third argument compares the doubles to six decimal places.
            Assert.Equal(184.8, new Paprint().PrintScript(item, query), 6);
            // The log is static and shared across calls, so the test reads its last line instead
            // of a fixed index.
            Assert.Equal("单价:0.001 排版数:4 成品宽:200 高:100", Valuation.Loger.Lines[Valuation.Loger.Lines.Count - 1]);
            Assert.Empty(query.ErrorTexts);

            query.script.Params.Clear();
            Assert.Equal(314.16, new Paprint().PrintScript(item, query), 6);
            Assert.Equal(new[] { "印刷 后工艺 '单价' 为0 !" }, query.ErrorTexts);

            Assert.Equal(0, new Paprint().PrintScript(new object(), query));
            Assert.Equal("此工艺需放在计价项目中", Valuation.Loger.Lines[Valuation.Loger.Lines.Count - 1]);
        }
    }
}
