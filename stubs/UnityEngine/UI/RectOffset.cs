// Stand-in for the engine's RectOffset and TouchScreenKeyboardType, used by the UI stand-ins.
namespace UnityEngine
{
    public partial class RectOffset
    {
        public int left { get; set; }
    }

    public enum TouchScreenKeyboardType
    {
        Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress
    }
}
