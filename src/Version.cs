/*
 * Stores a three-part version number that outside code can read but not change, and formats it as
 * dotted text.
 */
namespace BeastLink
{
    public class Version
    {
        internal Version(int major, int minor, int fix)
        {
            Major = major;
            Minor = minor;
            Fix = fix;
        }

        public int Major { get; private set; }
        public int Minor { get; private set; }
        public int Fix { get; private set; }

        public override string ToString()
        {
            // For example, major 1, minor 4 and fix 0 give "1.4.0".
            return $"{Major}.{Minor}.{Fix}";
        }
    }
}
