namespace Windows.Win32.Foundation
{
    /// <summary>
    /// A single ANSI character (win32 CHAR), the element type of __CHAR_129.
    /// </summary>
    public readonly struct CHAR
    {
        public readonly byte Value;
    }
}
