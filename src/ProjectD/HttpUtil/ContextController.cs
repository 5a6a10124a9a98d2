/*
 * Callback delegate types: completion receives a file path, failure an error string, and progress
 * two long sizes, so totals beyond int range fit.
 */
namespace Telreto.ProjectD.HttpUtil
{
	public delegate void OnComplete(string filepath);
	public delegate void OnFailed(string error);
	public delegate void OnProgress(long downSize, long totalSize);
}
