using FileHelpers;
using MoonSharp.Interpreter;

namespace Fenratro.Data
{
    /// <summary>
    /// A named formula, e.g. "fm_exp" = "1 + Intelligence / 100". Evaluate sets the given names
    /// as variables, then computes the formula.
    /// </summary>
    [DelimitedRecord("\t")]
    public class FormulaItem : Item
    {
        /// <summary>
        /// The formula "0", for formulas the tables lack.
        /// </summary>
        public static readonly FormulaItem Default = new FormulaItem { Id = "default", Formula = new Formula("0") };

        [FieldOrder(5), DisplayName("說明")]
        public string Description;

        [FieldOrder(10), DisplayName("公式")]
        [FieldConverter(typeof(FormulaConverter))]
        public Formula Formula;

        /// <summary>
        /// The value of the formula with each (name, value) set as a variable first; names not
        /// given keep their earlier values.
        /// </summary>
        public float Evaluate(params (string name, float value)[] args)
        {
            if (Formula == null)
            {
                return 0f;
            }
            var globals = Formula.SharedScript.Globals;
            for (int i = 0; i < args.Length; i++)
            {
                globals.Set(args[i].name, DynValue.NewNumber(args[i].value));
            }
            return Formula.Evaluate();
        }

        /// <summary>
        /// Evaluate rounded down, e.g. 12.9 gives 12.
        /// </summary>
        public int EvaluateToInt(params (string name, float value)[] args)
        {
            return UnityEngine.Mathf.FloorToInt(Evaluate(args));
        }

        public override string ToString()
        {
            return Id + " = " + Formula;
        }
    }
}
