// Replaces the studio framework: string helpers (lines, console tokens, file names).
using System;
using System.Collections.Generic;
using System.Text;

namespace WelteVikCore.Core;

public static partial class StringExtensions
{
    /// <summary>The lines of text, split at "\n", "\r\n" or "\r"; blank lines are kept.</summary>
    public static string[] SplitLines(this string text)
    {
        return text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
    }

    /// <summary>
    /// Whitespace-separated tokens; double quotes group words into one token (the quotes are
    /// dropped), e.g. <c>bind F1 "spawn robin"</c> gives bind, F1 and spawn robin.
    /// </summary>
    public static string[] SplitTokens(this string text)
    {
        var tokens = new List<string>();
        var current = new StringBuilder();
        bool inQuotes = false;
        bool hasToken = false;
        foreach (char c in text)
        {
            if (c == '"')
            {
                inQuotes = !inQuotes;
                hasToken = true;
            }
            else if (char.IsWhiteSpace(c) && !inQuotes)
            {
                if (hasToken)
                {
                    tokens.Add(current.ToString());
                    current.Clear();
                    hasToken = false;
                }
            }
            else
            {
                current.Append(c);
                hasToken = true;
            }
        }

        if (hasToken)
        {
            tokens.Add(current.ToString());
        }

        return tokens.ToArray();
    }

    /// <summary>The path without the extension of its last part: "Photos/a.b.json" gives "Photos/a.b".</summary>
    public static string RemoveFileExtension(this string path)
    {
        int dot = path.LastIndexOf('.');
        int separator = Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\'));
        return dot > separator + 1 ? path.Substring(0, dot) : path;
    }
}
