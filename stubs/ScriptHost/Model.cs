// Stand-in for the host program's model types (the program that loads ScriptDLL can't be had here):
// only the members that Paprint.cs uses.
namespace Paprint7_Model
{
    public class ModPaperSize
    {
        public double FinishWidth { get; set; }
        public double FinishHeight { get; set; }
        public int KaiCount { get; set; }
    }

    public class ModValuationItem
    {
        public int SuitCount { get; set; }
        public ModPaperSize modPaperSize { get; set; } = new ModPaperSize();
    }
}
