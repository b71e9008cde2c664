/*
 * Issues sequential uint IDs from a counter that Reset sets back to zero.
 */
namespace WelmeRen
{
public partial class Tools
{
    public class GenerateID
    {
        private uint m_curId = 0;

        public void Reset()
        {
            m_curId = 0;
        }

        public uint GetNextID()
        {
            // Pre-increment makes the first ID 1, so 0 from GetCurrentID means none issued since
            // construction or Reset.
            return ++m_curId;
        }

        public uint GetCurrentID()
        {
            return m_curId;
        }
    }
}
}
