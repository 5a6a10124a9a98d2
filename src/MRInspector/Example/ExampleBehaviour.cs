/*
 * Returns a two-line text from Represent, filled with the public ExampleString and the private,
 * Inspector-serialized _exampleInt.
 */
using UnityEngine;

namespace Telreto.MRInspector.Example
{
    public class ExampleBehaviour : MRBehaviour
    {
        public string ExampleString;

        [SerializeField]
        private int _exampleInt;

        public Color ExampleColor;

        public override string Represent()
        {
            const string representString = "<ExampleBehaviour ({0}, {1})>\n" + "This is Example.";
            // With ExampleString "a" and _exampleInt 3 this gives "<ExampleBehaviour (a, 3)>", a
            // newline, then "This is Example."; a null string formats as empty.
            return string.Format(representString, ExampleString, _exampleInt);
        }
    }
}
