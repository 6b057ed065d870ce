/// <summary>
/// Page is significant portion of a larger buffer's data,
/// similar to a book. It could need to pass explicites Offset or Size and
/// Offset and Size are structurally bound.
/// </summary>
public struct AgeBufferPage
{
    /// <summary>
    /// Begining of the page.
    /// </summary>
    public readonly int Offset;

    /// <summary>
    /// Length of the page.
    /// </summary>
    public readonly int Size;

    /// <summary>
    /// End of the page. Equals Offset + Size.
    /// </summary>
    public readonly int End;

    /// <summary>
    /// Construct a page.
    /// </summary>
    /// <param name="offset">Page offset</param>
    /// <param name="size">Page size</param>
    public AgeBufferPage(int offset, int size)
    {
        Offset = offset;
        Size = size;
        // End is exclusive: a page (4, 3) covers 4, 5 and 6 and has End 7.
        End = Offset + Size;
    }

    /// <summary>
    /// An empty valid page.
    /// </summary>
    /// <value>(0,0)</value>
    public static AgeBufferPage Zero { get { return new AgeBufferPage(0, 0); } }

    /// <summary>
    /// The default (invalid) page.
    /// </summary>
    /// <value>(-1,-1)</value>
    public static AgeBufferPage Invalid
    {
        get
        {
            // Negative offset and size make IsValid false; (0, 0) stays valid yet empty.
            return new AgeBufferPage(-1, -1);
        }
    }

    /// <summary>
    /// True if page has a positive or null offset, and a positive or null page size.
    /// </summary>
    public bool IsValid
    {
        get
        {
            return Offset >= 0 && Size >= 0;
        }
    }
}
