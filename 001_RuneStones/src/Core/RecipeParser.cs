/*
 * Turns a comma-separated recipe string into a list of item and amount costs, and turns such a
 * list back into the same text form. Problems are not thrown; they are collected as readable
 * messages in a list the caller supplies. Parse returns whatever entries were valid, so a caller
 * checks both the list and the errors to tell a partial recipe from an empty one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace RuneStones.Core
{
    /// <summary>Одна позиция рецепта: префаб предмета и количество.</summary>
    public sealed class Cost
    {
        public Cost(string item, int amount)
        {
            Item = item;
            Amount = amount;
        }

        public string Item { get; }

        public int Amount { get; }
    }

    /// <summary>
    /// Разбор рецепта вида «Предмет:количество, Предмет:количество».
    /// </summary>
    public static class RecipeParser
    {
        public const int MaxEntries = 4;

        /// <summary>
        /// Entries are kept in the order they appear. A malformed entry, a repeated item or any
        /// entry past the fourth is dropped. Example: "Stone:30, Wood:x, Stone:5" yields one cost,
        /// Stone 30, and two errors.
        /// </summary>
        public static List<Cost> Parse(string text, List<string> errors)
        {
            List<Cost> costs = new List<Cost>();
            if (string.IsNullOrWhiteSpace(text))
            {
                errors.Add("рецепт пуст");
                return costs;
            }
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            bool tooMany = false;
            foreach (string raw in text.Split(','))
            {
                string entry = raw.Trim();
                if (entry.Length == 0)
                {
                    continue;
                }
                string[] parts = entry.Split(':');
                // An entry with no colon or with several colons gets an empty item, which fails
                // the validation below. Item names are compared ordinally, so "stone" and "Stone"
                // count as different items.
                string item = parts.Length == 2 ? parts[0].Trim() : "";
                int amount = 0;
                bool valid = parts.Length == 2 && item.Length > 0
                    && int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out amount)
                    && amount > 0;
                if (!valid)
                {
                    errors.Add("запись «" + entry + "» не разобрана (нужно Предмет:количество, количество > 0)");
                }
                else if (!seen.Add(item))
                {
                    errors.Add("предмет " + item + " указан дважды, взято первое количество");
                }
                else if (costs.Count >= MaxEntries)
                {
                    // Overflow is reported once, after the loop, rather than once per extra entry.
                    tooMany = true;
                }
                else
                {
                    costs.Add(new Cost(item, amount));
                }
            }
            if (tooMany)
            {
                errors.Add($"в рецепте больше {MaxEntries} предметов, лишние отброшены");
            }
            // This is reached when the text held only commas and spaces, so no entry produced an
            // error of its own.
            if (costs.Count == 0 && errors.Count == 0)
            {
                errors.Add("рецепт пуст");
            }
            return costs;
        }

        public static string Format(IList<Cost> costs)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < costs.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(", ");
                }
                builder.Append(costs[i].Item).Append(':').Append(costs[i].Amount.ToString(CultureInfo.InvariantCulture));
            }
            return builder.ToString();
        }
    }
}
