/*
 * Holds a rectangle as four edge coordinates; the constructor takes a width and height and derives
 * the right and bottom edges from them.
 */
namespace IxroTor
{
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public RECT(int left, int top, int width, int height)
        {
            this.left = left;
            this.top = top;
            // For example, (10, 20, 100, 50) gives right 110 and bottom 70.
            right = left + width;
            bottom = top + height;
        }

        public void Clear()
        {
            left = 0;
            top = 0;
            right = 0;
            bottom = 0;
        }
    }
}
