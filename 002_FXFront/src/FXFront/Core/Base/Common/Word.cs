/*
 * Describes a vocabulary entry read from JSON with snake_case property names and its type stored
 * as an enum string. Its name maps to a PhraseKey through a fixed table.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace FXCore
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.SnakeCaseNamingStrategy))]
    public class Word
    {
        static IList<Word> words { get { return Product.data.words; } }
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public enum Type { command, predicate, attribute, [EnumMember(Value = "type-specifier")] typeSpecifier };
        public Type type { get; set; }
        public string name { get; set; }
        public string explanation { get; set; }
        public PhraseKey key
        {
            get
            {
                // Names absent from the table yield null instead of throwing.
                if (!Word.nameKeyTable.ContainsKey(this.name)) return null;
                return Word.nameKeyTable[this.name];
            }
        }
        static Dictionary<string, PhraseKey> nameKeyTable = new Dictionary<string, PhraseKey>{
         {"expand",PhraseKey.ExpandKey},
         {"factorize", PhraseKey.FactorizeKey},
         {"graph",PhraseKey.GraphKey},
         {"determinant",PhraseKey.DetKey},
         {"domain",PhraseKey.DomainKey},
         {"range",PhraseKey.RangeKey}
       };
    }

}
