/*
 * Six face expressions, Normal 0 through Feared 5, with the same order as RunnerFaceType and
 * CharacterFaceType.
 */
namespace Telreto.ProjectD.Examples
{
    public enum Face
    {
        Normal,
        ClosingEyes,
        Smiling,
        Pained,
        Angry,
        Feared,
    }
}
