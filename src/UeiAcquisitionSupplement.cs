/*
 * Strips from a free-text acquisition annotation the clauses that only repeat places or traders
 * already shown as routes, and returns what is left as a supplement. Filter gathers normalized
 * names from the entry's routes and from the routes of any container it comes in; TrySplit cuts
 * the annotation into clauses at slashes, ideographic commas and line breaks outside brackets and
 * quotes; PreserveConditionContext puts back matched clauses that still give context. When
 * splitting fails or nothing is removed, the annotation comes back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>Shows only old-text clauses with no matching route, preserving their original order.</summary>
internal static class UeiAcquisitionSupplement
{
    /// <summary>
    /// One clause, the separator text before it (empty for the first), and the index of the text
    /// line it sits on.
    /// </summary>
    private readonly struct Part
    {
        public readonly string Text;
        public readonly string SeparatorBefore;
        public readonly int Line;

        public Part(string text, string separatorBefore, int line)
        {
            Text = text;
            SeparatorBefore = separatorBefore;
            Line = line;
        }
    }

    public static string Filter(UeiAcquisitionIndex index, UeiEntryKind kind, string id, string annotation)
    {
        if (string.IsNullOrWhiteSpace(annotation)) return string.Empty;
        var covered = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var route in index.Get(kind, id))
        {
            AddRoute(covered, route);
            if (route.Kind == UeiAcquisitionRouteKind.FilledContainer && route.Container != null)
                foreach (var containerRoute in index.Get(UeiEntryKind.Item, route.Container.Id))
                    AddRoute(covered, containerRoute);
        }
        // A failed split, such as an unbalanced bracket or an empty clause, keeps the whole
        // annotation rather than cutting it wrongly.
        if (covered.Count == 0 || !TrySplit(annotation, out var parts)) return annotation;
        var match = new bool[parts.Count];
        for (var i = 0; i < parts.Count; i++) match[i] = covered.Contains(Normalize(parts[i].Text));
        // match keeps the raw result while remove is edited, since PreserveConditionContext reads
        // both.
        var remove = (bool[])match.Clone();
        PreserveConditionContext(parts, match, remove);
        var changed = false;
        var text = new StringBuilder();
        var lastKept = -1;
        for (var i = 0; i < parts.Count; i++)
        {
            if (remove[i]) { changed = true; continue; }
            // If the dropped clauses between two kept ones include a line change, the first line
            // break is used instead of the inline separator; e.g. A / B on one line, C on the
            // next, B dropped, gives A, a newline, then C.
            if (lastKept >= 0)
            {
                var separator = parts[i].SeparatorBefore;
                for (var line = lastKept + 1; line <= i; line++)
                    if (parts[line].Line != parts[line - 1].Line) { separator = parts[line].SeparatorBefore; break; }
                text.Append(separator);
            }
            text.Append(parts[i].Text);
            lastKept = i;
        }
        // With nothing dropped the original string is returned, keeping its exact spacing.
        return changed ? text.ToString() : annotation;
    }

    /// <summary>
    /// Collects every name a reader may have written for this route: ids, raw names, localized
    /// names, and fixed Chinese and English aliases for medcrate and for traders.
    /// </summary>
    private static void AddRoute(HashSet<string> covered, UeiAcquisitionRoute route)
    {
        var building = route.Building;
        if (building != null)
        {
            Add(covered, building.Id);
            Add(covered, building.Name);
            Add(covered, UeiI18n.BuildingText(building.Id, building.Name));
            if (string.Equals(building.Id, "medcrate", StringComparison.OrdinalIgnoreCase))
            { Add(covered, "医疗箱"); Add(covered, "医疗物资箱"); Add(covered, "Medical crate"); }
        }
        if (route.Kind == UeiAcquisitionRouteKind.FilledContainer && route.Container != null)
        { Add(covered, route.Container.Id); Add(covered, route.Container.Name); Add(covered, UeiI18n.ItemText(route.Container.Id, route.Container.Name)); }
        if (route.Kind == UeiAcquisitionRouteKind.Trade || route.Kind == UeiAcquisitionRouteKind.WeaponTrade)
        { Add(covered, "交易"); Add(covered, "商人"); Add(covered, "Trade"); Add(covered, "Trading"); Add(covered, "Trader"); Add(covered, "Traders"); Add(covered, UeiI18n.T("acquisition.card.trader")); }
        if (route.Kind == UeiAcquisitionRouteKind.WeaponTrade)
        { Add(covered, "武器商人"); Add(covered, "Weapon trader"); Add(covered, "Weapon traders"); }
    }

    private static void Add(HashSet<string> covered, string value) { var normal = Normalize(value); if (normal.Length > 0) covered.Add(normal); }
    /// <summary>
    /// Trims both ends and collapses each whitespace run to one space; case is left to the set's
    /// comparer.
    /// </summary>
    private static string Normalize(string value)
    {
        var text = new StringBuilder();
        var gap = false;
        foreach (var character in value)
        {
            if (char.IsWhiteSpace(character)) { gap = text.Length > 0; continue; }
            if (gap) text.Append(' ');
            text.Append(character);
            gap = false;
        }
        return text.ToString();
    }

    /// <summary>
    /// Fails on an unmatched closer, an unclosed pair, or an empty clause, which covers doubled,
    /// leading and trailing separators and blank lines.
    /// </summary>
    private static bool TrySplit(string annotation, out List<Part> parts)
    {
        parts = new List<Part>();
        var pairs = new Stack<char>();
        var start = 0;
        var line = 0;
        var separator = string.Empty;
        for (var i = 0; i < annotation.Length; i++)
        {
            var c = annotation[i];
            // Inside a quote everything up to its closer is skipped, a backslash also skipping the
            // next character; inside brackets further openers nest and separators are ignored.
            if (pairs.Count > 0)
            {
                var expected = pairs.Peek();
                if (c == expected) { pairs.Pop(); continue; }
                if (IsQuote(expected))
                {
                    if (c == '\\' && i + 1 < annotation.Length) i++;
                    continue;
                }
            }
            // A straight apostrophe opens a quote only at the start or after a non-letter,
            // non-digit, so a word like don't stays plain text.
            var close = c switch
            {
                '(' => ')',
                '（' => '）',
                '[' => ']',
                '【' => '】',
                '{' => '}',
                '「' => '」',
                '『' => '』',
                '《' => '》',
                '〈' => '〉',
                '“' => '”',
                '‘' => '’',
                '"' => '"',
                '\'' when i == 0 || !char.IsLetterOrDigit(annotation[i - 1]) => '\'',
                _ => '\0'
            };
            if (close != '\0') { pairs.Push(close); continue; }
            // A closer that is not the one expected, or that stands outside any pair, fails the
            // split, including a curly apostrophe inside a word.
            if (c is ')' or ']' or '}' or '’' or '”' or '〉' or '》' or '」' or '』' or '】' or '）') return false;
            var lineBreak = pairs.Count == 0 && c is '\n' or '\r' or '\u2028' or '\u2029';
            if (pairs.Count > 0 || (!lineBreak && c != '/' && c != '／' && c != '、')) continue;
            var text = annotation.Substring(start, i - start).Trim();
            if (text.Length == 0) return false;
            parts.Add(new Part(text, separator, line));
            separator = c.ToString();
            if (c == '\r' && i + 1 < annotation.Length && annotation[i + 1] == '\n')
            {
                separator = "\r\n";
                i++;
            }
            // CRLF is a single text line and must not be counted as two source lines.
            if (lineBreak) line++;
            start = i + 1;
        }
        if (pairs.Count > 0) return false;
        var tail = annotation.Substring(start).Trim();
        if (tail.Length == 0) return false;
        parts.Add(new Part(tail, separator, line));
        return true;
    }

    private static bool IsQuote(char c) => c is '"' or '\'' or '’' or '”';

    /// <summary>
    /// Works line by line: a line whose unmatched clause starts with an opening bracket is kept
    /// whole, as are the fully matched lines after it, and a line with any unmatched clause
    /// restores the line above it or the whole fully matched run just above.
    /// </summary>
    private static void PreserveConditionContext(List<Part> parts, bool[] matched, bool[] remove)
    {
        var before = 0;
        var active = 0;
        var activeValid = false;
        var activeMarked = false;
        for (var start = 0; start < parts.Count;)
        {
            var next = start + 1;
            while (next < parts.Count && parts[next].Line == parts[start].Line) next++;
            var allMatched = true;
            var marked = false;
            for (var i = start; i < next; i++)
            {
                allMatched &= matched[i];
                // Text[0] exists because TrySplit rejects empty clauses.
                marked |= !matched[i] && parts[i].Text[0] is '(' or '[' or '{' or '【' or '（';
            }
            if (marked || (activeMarked && allMatched))
                for (var i = start; i < next; i++) remove[i] = false;
            // E.g. lines Crate and Barrel, both matched, then an unmatched line: both earlier
            // lines are restored.
            if (!allMatched && start > 0)
                for (var clause = activeValid ? active : before; clause < start; clause++) remove[clause] = false;
            // active holds the first line of the current run of fully matched lines.
            if (allMatched && !activeValid) active = start;
            before = start;
            activeValid = allMatched;
            activeMarked = marked || (activeMarked && allMatched);
            start = next;
        }
    }
}
