/*
 * Immutable carrier of a money amount, set once through the constructor.
 */
namespace Telreto.ProjectD.Content.Structures
{
    public class DropPossession
    {
        public DropPossession(int money)
        {
            this.Money = money;
        }

        public int Money { get; private set; }
    }
}
