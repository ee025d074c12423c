namespace DRAVOVIA.Adaptos
{
    public enum AdaptosTrackMarker
    {
        any,
        A,
        B,
        C,
        D
    }
}
