/*
 * Holds a file path with a line and an offset, and starts as an empty path with both numbers at -1
 * when built without arguments.
 */
namespace BrineRel
{
    /// <summary>
    /// Current selection cursorposition
    /// </summary>
    public class FileCursorPosition
    {
        public FileCursorPosition()
        {
            File = "";
            // -1 marks both the line and the offset as not set.
            Line = Offset = -1;
        }

        public FileCursorPosition(string file, int line, int offset)
        {
            File = file; Line = line; Offset = offset;

        }

        public string File { get; set; }
        public int Line { get; set; }
        public int Offset { get; set; }
    }
}
