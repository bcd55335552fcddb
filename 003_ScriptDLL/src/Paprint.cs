/*
 * Prices printing for a valuation item from the finished size plus a 10-unit margin on each
 * dimension, times the layout count, unit price and suit count.
 */
using Paprint7_Model;
using Paprint7_Logic;

namespace ScriptDLL
{
    public class Paprint //自定义函数 类名固定
    {
        public double PrintScript(object obj, ScriptParamQuery scriptParamQuery)
        {
            ValuationItem valuationItem = obj as ValuationItem; //计价项对象
            if (valuationItem == null)
            {
                Valuation.Loger.Add("此工艺需放在计价项目中");
                return 0;
            }
            double value = 0;
            double PrintPrice = 0.0017;
            double sizeAdd = 10;

            // If "单价" is not found, an error text is added and PrintPrice keeps whatever the query
            // leaves, starting at 0.0017.
            if (!scriptParamQuery.QueryValue("单价", ref PrintPrice))
            {
                scriptParamQuery.AddErrorText(scriptParamQuery.script.Name + " 后工艺 '单价' 为0 !");
            }

            // Example: a 200×300 finish with 2 per sheet gives 210 × 310 × 2 × 0.0017 = 221.34.
            value = (valuationItem.modPaperSize.FinishWidth + sizeAdd) * (valuationItem.modPaperSize.FinishHeight + sizeAdd) * valuationItem.modPaperSize.KaiCount * PrintPrice;
            // This cast requires the item to also be a ModValuationItem.
            value = ((ModValuationItem)valuationItem).SuitCount * value;

            Valuation.Loger.AddFormat("单价:{0} 排版数:{1} 成品宽:{2} 高:{3}", PrintPrice, valuationItem.modPaperSize.KaiCount, valuationItem.modPaperSize.FinishWidth, valuationItem.modPaperSize.FinishHeight);

            return value;
        }
    }
}
