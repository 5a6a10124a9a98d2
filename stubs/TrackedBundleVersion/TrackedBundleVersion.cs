// Stand-in for TrackedBundleVersion, the class a build script generates from the player settings:
// the bundle version of this build. The version is the one the client reports to its server
// ("client_ver" in OutGameAppController).
public class TrackedBundleVersion
{
	private static readonly TrackedBundleVersion _current = new TrackedBundleVersion("0.0.1");

	public readonly string version;

	private TrackedBundleVersion(string version)
	{
		this.version = version;
	}

	public static TrackedBundleVersion Current { get { return _current; } }
}
