/// <summary>
/// A score with an optional type name and maximum count; the single-argument constructor leaves
/// type null and maxCount zero.
/// </summary>
public struct VisualScoreInfo
{
    public string type;
    public float  maxCount;
    public float  score;

    public VisualScoreInfo( float score, string type, float maxCount )
    {
        this.score = score;
        this.type  = type;

        this.maxCount = maxCount;
    }

    public VisualScoreInfo( float score ) : this( score, null, 0 )
    {
    }
}
