// Stand-in for Android.Runtime (Mono.Android), for the Android head's generated Resource files.
// There are no library resources on the stand-in device whose ids would need updating.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
