// Stand-in for the licence service, which can't be had here: it always refuses, whatever the key.
namespace ZENTERENUnits
{
    public static class LicenceService
    {
        /// <summary>The licensed features of the key, comma separated, or null when the key is refused.</summary>
        public static string Check(string key)
        {
            return null;
        }
    }
}
