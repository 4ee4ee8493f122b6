// Stand-in for the Google Play Games SDK's logger switch (GooglePlayGames.OurUtils.Logger).
namespace GooglePlayGames.OurUtils
{
    public static class Logger
    {
        public static bool WarningLogEnabled = false;
    }
}
