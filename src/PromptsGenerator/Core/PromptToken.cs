using System.Collections.Generic;

namespace DorteTor.PromptsGenerator.Core
{
    /// <summary>
    /// A single atomic building block of a positive or negative AI prompt.
    /// Category is a controlled vocabulary (Subject, Lighting, Camera, Material, ...).
    /// </summary>
    public class PromptToken {

        public string Category { get; set; }
        public string Value { get; set; }
        public double Weight { get; set; }
        public bool Negative { get; set; }
        public List<string> Tags { get; set; }

        public PromptToken(string category, string value) {
            Category = category;
            Value = value;
            // Neutral weight, so PromptTokenGoo.ToString omits the multiplier suffix for this
            // constructor's tokens.
            Weight = 1.0;
            Negative = false;
            // Tags always starts as an empty list, never null, so callers can add to it directly.
            Tags = new List<string>();
        }

        public PromptToken(string category, string value, double weight, bool negative = false) {
            Category = category;
            Value = value;
            Weight = weight;
            Negative = negative;
            Tags = new List<string>();
        }

        /// <summary>
        /// Copies the Tags into a new list, so editing a clone's tags leaves the source token
        /// untouched.
        /// </summary>
        public PromptToken Clone() {
            var copy = new PromptToken(Category, Value, Weight, Negative);
            copy.Tags.AddRange(Tags);
            return copy;
        }

        public override string ToString() => Value;
    }
}
