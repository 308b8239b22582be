using Grasshopper.Kernel.Types;

namespace DorteTor.PromptsGenerator.Core
{
    /// <summary>
    /// Grasshopper wrapper for PromptToken. Lets tokens flow through the GH canvas
    /// like native data, and allows casting strings into tokens automatically.
    /// </summary>
    public class PromptTokenGoo : GH_Goo<PromptToken> {

        public PromptTokenGoo() {
            Value = null;
        }
        public PromptTokenGoo(PromptToken token) {
            Value = token;
        }

        /// <summary>
        /// A token whose text is null, empty or whitespace counts as invalid, even if its category
        /// and weight are set.
        /// </summary>
        public override bool IsValid => Value != null &&
                                                !string.IsNullOrWhiteSpace(Value.Value);

        public override string TypeName => "PromptToken";
        public override string TypeDescription => "An AI prompt token (category + value + weight)";

        /// <summary>
        /// Clones the token so that downstream components cannot mutate the instance held upstream.
        /// </summary>
        public override IGH_Goo Duplicate() => new PromptTokenGoo(Value?.Clone());

        public override string ToString() {
            if(Value == null)
                return "Null Prompt Token";

            // Exact comparison with 1.0 hides the suffix; 1.5 prints " ×1.5", and 1.25 is rounded
            // to one decimal in display only.
            string weight = Value.Weight == 1.0 ? "" : $" ×{Value.Weight:0.0}";
            string neg = Value.Negative ? " [NEG]" : "";
            return $"[{Value.Category}] {Value.Value}{weight}{neg}";
        }

        /// <summary>
        /// Allows passing a raw string into a PromptToken input — auto-casts to
        /// a Custom-category token so the designer doesn't have to wrap plain text.
        /// </summary>
        public override bool CastFrom(object source) {
            if(source is PromptToken t) {
                Value = t;
                return true;
            }
            // Whitespace-only strings are rejected here rather than becoming tokens that would
            // fail IsValid.
            if(source is string s && !string.IsNullOrWhiteSpace(s)) {
                Value = new PromptToken("Custom", s);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Allows using a PromptTokenGoo wherever a string is expected —
        /// the token's value is passed on as text.
        /// </summary>
        public override bool CastTo<Q>(ref Q target) {
            if(typeof(Q) == typeof(string)) {
                // A null token casts to an empty string instead of null, so string consumers
                // always receive text.
                target = (Q)(object)(Value?.Value ?? "");
                return true;
            }
            if(typeof(Q) == typeof(PromptToken)) {
                target = (Q)(object)Value;
                return true;
            }
            return false;
        }
    }
}
