/*
 * Holds two values of any types and chooses which one ToString shows, so one object can carry both
 * values while a list shows just one of them.
 */
namespace ElneLin.Common
{
    public class ValuePair<TFirst, TSecond>
    {
        public ValuePair(TFirst itemFirst, TSecond itemSecond, DisplayModes displayMode = DisplayModes.First)
        {
            First = itemFirst;
            Second = itemSecond;
            DisplayMode = displayMode;
        }

        public TFirst First { get; private set; }
        public TSecond Second { get; private set; }

        //Control what shows in ToString, mostly needed for ComboBoxes
        public DisplayModes DisplayMode { get; set; }

        public override string ToString()
        {
            switch (DisplayMode)
            {
                case DisplayModes.First:
                    // A null First throws here, while Both would show it as empty.
                    return First.ToString();
                case DisplayModes.Second:
                    return Second.ToString();
                // Any value other than First or Second lands here. For example, First 1 and Second
                // "a" give "[1, a]".
                default: //DisplayModes.Both
                    return $"[{First}, {Second}]";
            }
        }

        //Controls what ValuePair.ToString() outputs, either First, Second, or Both.
        public enum DisplayModes : int
        {
            First, Second, Both
        }
    }
}
