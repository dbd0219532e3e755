/*
 * A string-keyed Character map whose keys compare ordinally ignoring case, so "Player" and
 * "player" hit the same entry. It is serialized by a custom MessagePack formatter.
 */
using System;
using System.Collections.Generic;
using MessagePack;
using Fenratro.Data.Converter;

namespace Fenratro.Data
{
    [MessagePackFormatter(typeof(CharacterDictionaryFormatter))]
    public class CharacterDictionary : Dictionary<string, Character>
    {
        public CharacterDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {

        }

        public CharacterDictionary(int count) : base(count, StringComparer.OrdinalIgnoreCase)
        {

        }
    }
}
