// PLACEHOLDER (integration only): replaced by the real LoginService, SpeakerUtils and AutoUpdateStart.
namespace lanrinia
{
    public class LoginService
    {
        public void doLogin(string mobile, string password, LoginSuccess onSuccess, LoginError onError) { }
        public static void SyncData() { }
        public static void updateLastLoginTime(string userId) { }
        public static void StartSession() { }
    }
    public static class SpeakerUtils { public static void Speak(string s) { } public static void SpeakAsync(string s) { } }
    public static class AutoUpdateStart { public static bool doUpdate(string[] args) { return false; } }
}
