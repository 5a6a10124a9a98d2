/*
 * Looks up text by id in the Try style, giving the text through an out parameter.
 */
namespace Telreto.ProjectD
{
	public interface ITextFindable
	{
		// Methods
		bool TryGetText(string id, out string outText);
	}
}
