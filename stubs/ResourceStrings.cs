// Stand-in for the string store that the library hides behind ResourceStrings.ht(n) and
// ResourceStrings.GetString(n). Those strings stay hidden: this file decodes nothing, holds no
// text in their place and is no decoder. Every key gives "{0}", so a formatted call still carries
// its first value; names and texts built from these strings are therefore not the real ones.
internal static class ResourceStrings
{
    internal static string GetString(int key)
    {
        return "{0}";
    }

    internal static string ht(int key)
    {
        return GetString(key);
    }
}
