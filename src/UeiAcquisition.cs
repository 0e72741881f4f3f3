/*
 * Pulls acquisition source text out of an item description that may carry rich-text tags. The text
 * is split into lines, and the count of open color tags is carried from line to line. A line whose
 * text before its first colon is a known label gives its value directly. An empty value opens a
 * branch that collects the following lines until something ends it: a blank line, a new label, an
 * undecorated second line, or the closing of the label's color. Results are de-duplicated and
 * joined with newlines.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

static class UeiAcquisition
{
    static readonly Regex LineBreakTags =
        new Regex("<br\\s*/?>", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Matches tags that start with a letter plus short color tags such as &lt;#f80&gt;; these are
    /// both counted for color depth and stripped from each line.
    /// </summary>
    static readonly Regex RichTextTags =
        new Regex(
            @"</?[a-z][^>\r\n]*>|<#[0-9a-f]{3,8}>",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    static readonly char[] LineSeparators = { '\r', '\n', '\u2028', '\u2029' };
    static readonly char[] LabelSeparators = { ':', '：' };
    static readonly char[] OpeningParentheses = { '(', '（' };
    static readonly char[] ClosingParentheses = { ')', '）' };
    static readonly char[] LineDecorations = { ' ', '\t', '|', '│', '┃', '▌' };

    /// <summary>
    /// Matched case-insensitively against the trimmed text before the first colon, so a label must
    /// stand alone before its colon.
    /// </summary>
    static readonly HashSet<string> Labels =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "获取", "获取途径", "获取来源", "获取/制作", "获取／制作",
            "獲取", "獲取途徑", "獲取來源", "獲取/製作", "獲取／製作",
            "获得", "獲得", "来源", "來源",
            "Acquisition", "Acquired from", "Obtained from", "Source", "Sources",
        };

    public static string Extract(string description)
    {
        if (string.IsNullOrWhiteSpace(description))
            return string.Empty;

        var sources = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        // Keeps first-seen order and drops blank values and exact repeats.
        void AddSource(string value)
        {
            if (!string.IsNullOrWhiteSpace(value) && seen.Add(value))
                sources.Add(value);
        }

        bool capturing = false, acquisitionBranch = false, sourceBodySeen = false;
        // labelColorDepth is the depth at the label line, so a colored label keeps its branch open
        // while that color stays open.
        int colorDepth = 0, labelColorDepth = 0;

        foreach (var sourceLine in LineBreakTags.Replace(description, "\n")
                     .Split(LineSeparators)) {
            // Depth before this line's own tags, used to tell whether the label's color had
            // already closed when the line began.
            int lineStartDepth = colorDepth;
            foreach (Match tag in RichTextTags.Matches(sourceLine)) {
                if (tag.Value.StartsWith("</color", StringComparison.OrdinalIgnoreCase))
                    colorDepth = Math.Max(0, colorDepth - 1);
                else if (tag.Value.StartsWith("<color", StringComparison.OrdinalIgnoreCase) ||
                         tag.Value.StartsWith("<#", StringComparison.Ordinal))
                    ++colorDepth;
            }

            var line = RichTextTags.Replace(sourceLine, string.Empty).Trim();
            var content = line.TrimStart(LineDecorations).TrimStart();
            // A line that held only tags or decorations ends the branch when it is truly blank or
            // when it closed the label's color.
            if (content.Length == 0) {
                if (string.IsNullOrWhiteSpace(sourceLine) ||
                    (labelColorDepth > 0 && colorDepth < labelColorDepth))
                    acquisitionBranch = false;
                continue;
            }

            int labelIndex = content.IndexOfAny(LabelSeparators);
            var label = labelIndex < 0 ? string.Empty : content.Substring(0, labelIndex).Trim();
            if (Labels.Contains(label)) {
                var value = content.Substring(labelIndex + 1).Trim();
                AddSource(value);
                // In Source: Merchant the value is the whole source and no branch opens; an empty
                // value makes the following lines the body.
                acquisitionBranch = value.Length == 0;
                capturing = label.IndexOf("制作", StringComparison.Ordinal) >= 0 ||
                            label.IndexOf("製作", StringComparison.Ordinal) >= 0;
                sourceBodySeen = false;
                labelColorDepth = colorDepth;
                continue;
            }

            if (!acquisitionBranch) continue;

            int opening = content.IndexOfAny(OpeningParentheses);
            int closing = content.IndexOfAny(ClosingParentheses);
            // A colon inside an unclosed parenthesis, as in Shop (note: rare), is not a new label:
            // the opening comes before the colon and the closing after it.
            bool opensParenthetical = opening >= 0 && opening < labelIndex &&
                (closing < 0 || closing > labelIndex);
            bool newLabel = labelIndex >= 0 && !opensParenthetical;
            bool requirementLabel = label == "制作" || label == "製作" ||
                label.StartsWith("制作(", StringComparison.Ordinal) ||
                label.StartsWith("制作（", StringComparison.Ordinal) ||
                label.StartsWith("製作(", StringComparison.Ordinal) ||
                label.StartsWith("製作（", StringComparison.Ordinal);
            bool decoratedBodyLine =
                Array.IndexOf(LineDecorations, line[0]) >= 0;
            // The line is dropped and the branch ends if the label's color closed before the line
            // began, if a second body line lacks a leading decoration, or if a new label appears
            // that is not a requirement line allowed by a 制作/製作 label.
            if ((labelColorDepth > 0 && lineStartDepth < labelColorDepth) ||
                (sourceBodySeen && !decoratedBodyLine) ||
                (newLabel && !(capturing && requirementLabel))) {
                acquisitionBranch = false;
                continue;
            }

            AddSource(content);
            sourceBodySeen = true;
            // With an uncolored label the branch closes after one body line: Source: then |
            // Merchant collects Merchant and ignores the next line. With a colored label,
            // decorated lines keep being collected up to the line that closes the color.
            acquisitionBranch = labelColorDepth > 0 && colorDepth >= labelColorDepth;
        }

        return string.Join("\n", sources);
    }
}
