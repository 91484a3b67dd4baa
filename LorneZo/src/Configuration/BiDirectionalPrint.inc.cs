/*
 * Holds the on/off flag, input choice and active level for bidirectional printing, which default
 * to disabled, Input3 and ActiveHigh. Save writes the two enum settings as their names, and Load
 * parses them back without regard to case.
 */
namespace LorneZo.Configuration
{
    public class BiDirectionalPrintConfig : Brarimex.Utilities.ISerializer
    {
        public bool Enabled { get; set; }
        public BiDirectionalPrintInput Input { get; set; }
        public BiDirectionalPrintReverseState ReverseState { get; set; }

        public BiDirectionalPrintConfig()
        {
            Enabled = false;
            Input = BiDirectionalPrintInput.Input3;
            ReverseState = BiDirectionalPrintReverseState.ActiveHigh;
        }

        public void Load(Brarimex.Utilities.Serializer serializer)
        {
            Enabled = serializer.Read("enableBiDirectionalPrint", false);
            // Enum.Parse throws an ArgumentException when a stored name matches no member, so the
            // default covers only a missing key.
            Input = (BiDirectionalPrintInput)System.Enum.Parse(typeof(BiDirectionalPrintInput), serializer.Read("biDirectionalPrintInput", BiDirectionalPrintInput.Input3.ToString()), true);
            ReverseState = (BiDirectionalPrintReverseState)System.Enum.Parse(typeof(BiDirectionalPrintReverseState), serializer.Read("biDirectionalPrintReverseState", BiDirectionalPrintReverseState.ActiveHigh.ToString()), true);
        }

        public void Save(Brarimex.Utilities.Serializer serializer)
        {
            serializer.Write("enableBiDirectionalPrint", Enabled);
            serializer.Write("biDirectionalPrintInput", Input.ToString());
            serializer.Write("biDirectionalPrintReverseState", ReverseState.ToString());
        }
    }
}
