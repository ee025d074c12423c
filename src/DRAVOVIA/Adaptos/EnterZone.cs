namespace DRAVOVIA.Adaptos
{
    public enum EnterZone
    {
        fromNextCuePoint,
        fromLastEnd
    }
}
