namespace RuneStones.Core
{
    /// <summary>Вид рунного камня, в порядке каталога.</summary>
    public enum RuneKind
    {
        Repair,
        Calm,
        Hearth,
        Clarity,
        Comfort,
        Ward,
    }
}
