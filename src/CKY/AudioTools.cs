namespace CKY
{
    /// <summary>
    /// Audio helpers; ExpressionManager imports them (using static) but calls none.
    /// </summary>
    public static class AudioTools
    {
    }
}
