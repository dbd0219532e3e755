using System;
using MoonSharp.Interpreter;

namespace Fenratro.Data
{
    /// <summary>
    /// An arithmetic expression in Lua syntax, e.g. "Physique * 2 + math.floor(Level / 5)". It is
    /// evaluated in SharedScript, whose globals are its variables: FormulaItem sets the named
    /// values it is given, and battle sets the unit's values and the turn before it evaluates.
    /// </summary>
    public class Formula
    {
        /// <summary>
        /// The one Lua state of every formula.
        /// </summary>
        public static readonly Script SharedScript = new Script(CoreModules.Preset_SoftSandbox);

        private DynValue function;

        public string Expression { get; private set; }

        public Formula(string expression)
        {
            Expression = expression;
        }

        /// <summary>
        /// The value of the expression with the current globals of SharedScript; an expression
        /// that fails, or gives no number, is logged and gives 0.
        /// </summary>
        public float Evaluate()
        {
            if (string.IsNullOrEmpty(Expression))
            {
                return 0f;
            }
            try
            {
                if (function == null)
                {
                    function = SharedScript.LoadString("return " + Expression, null, Expression);
                }
                var result = SharedScript.Call(function).CastToNumber();
                if (result == null)
                {
                    Logger.LogError($"公式 {Expression} 的結果不是數字");
                    return 0f;
                }
                return (float)result.Value;
            }
            catch (Exception e)
            {
                Logger.LogError($"公式 {Expression} 無法計算 : {e.Message}");
                return 0f;
            }
        }

        public override string ToString()
        {
            return Expression;
        }
    }
}
