/*
 * Normalizes a string to Unicode form KC and checks it against SASLprep-style rules, returning the
 * normalized string or throwing ArgumentException. A first pass rejects characters by Unicode
 * category, by a fixed code-point set, or for being any surrogate half. A second pass flags
 * bidirectional controls and classifies letters as right-to-left or left-to-right using Unicode
 * categories only. The static sets are read-only and shared across calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class SaslPrep
{
    /// <summary>
    /// Any normalized character in one of these categories is rejected in the first pass.
    /// </summary>
    static readonly HashSet<UnicodeCategory> ProhibitedCharacters = new HashSet<UnicodeCategory>()
{
    UnicodeCategory.Control,
    UnicodeCategory.Format,
    UnicodeCategory.Surrogate,
    UnicodeCategory.PrivateUse,
    UnicodeCategory.OtherSymbol,
    UnicodeCategory.LineSeparator,
    UnicodeCategory.ParagraphSeparator
};
    //https://tools.ietf.org/html/rfc4013#section-2
    static readonly HashSet<char> ProhibitedChars = new HashSet<char>()
    {
    (char)0x00AD,(char)0x034F,(char)0x1806,(char)0x180B,
    (char)0x180C,(char)0x180D,(char)0x200B,(char)0x200C,(char)0x200D, (char)0x2060,
    (char)0xFE00,(char)0xFE01,(char)0xFE02,(char)0xFE03,(char)0xFE04,(char)0xFE05,
    (char)0xFE06,(char)0xFE07,(char)0xFE08,(char)0xFE09,(char)0xFE0A,(char)0xFE0B,
    (char)0xFE0C,(char)0xFE0D,(char)0xFE0E,(char)0xFE0F,(char)0xFEFF
    };//https://tools.ietf.org/html/rfc3454#appendix-B.1;

    /// <summary>
    /// Checked only in the second pass, so a string that also holds a first-pass character fails
    /// with the first-pass message.
    /// </summary>
    static readonly HashSet<char> BiDiProhibited = new HashSet<char>()
    {
        (char)0x202A,(char)0x202B,(char)0x202C,(char)0x202D,(char)0x202E
        ,(char)0x206A,(char)0x206B,(char)0x206C,(char)0x206D,(char)0x206E,(char)0x206F
    };//https://tools.ietf.org/html/rfc3454#appendix-C.8


    /// <summary>
    /// Null throws ArgumentNullException; an empty string skips every loop and check and comes back
    /// empty.
    /// </summary>
    public static string NormalizeSaslPrep(string input)
    {
        if (input == null)
            throw new ArgumentNullException(nameof(input));
        //Apply Unicode normalization
        string normalized = input.Normalize(NormalizationForm.FormKC);

        // filter out prohibited chars
        foreach (char c in normalized)
        {
            // Surrogate halves are rejected one by one, so any character stored as a pair fails
            // here.
            if (ProhibitedCharacters.Contains(CharUnicodeInfo.GetUnicodeCategory(c)) || ProhibitedChars.Contains(c) || char.IsHighSurrogate(c) || char.IsLowSurrogate(c))
            {
                throw new ArgumentException("String contains prohibited character: examine https://tools.ietf.org/html/rfc4013#section-2");

            }
        }
        bool hasRTL = false;
        bool hasLTR = false;
        foreach (char c in normalized)
        {
            UnicodeCategory cat = CharUnicodeInfo.GetUnicodeCategory(c);
            // IsRTLorAL is tried first, so an OtherLetter character sets only hasRTL even though
            // IsL also accepts it.
            if (IsRTLorAL(cat))
            {
                hasRTL = true;
            }
            else if (IsL(cat))
            {
                hasLTR = true;
            }

            if (BiDiProhibited.Contains(c))
            {
                throw new ArgumentException("String contains prohibited character: examine https://tools.ietf.org/html/rfc3454#appendix-C.9");
            }
        }

        // Rule 2: RTL and LTR cannot mix
        if (hasRTL && hasLTR)
        {
            throw new ArgumentException(
                "Text contains both RTL and LTR characters, which violates RFC 3454 requirements."
            );
        }

        // Rule 3: If RTL exists, first and last char must both be RTL
        if (hasRTL)
        {
            // normalized has at least one character here, since hasRTL was set inside the loop.
            var firstCat = CharUnicodeInfo.GetUnicodeCategory(normalized[0]);
            var lastCat = CharUnicodeInfo.GetUnicodeCategory(normalized[normalized.Length - 1]);

            if (!IsRTLorAL(firstCat) || !IsRTLorAL(lastCat))
            {
                throw new ArgumentException(
                    "Bidirectional text requires the first and last characters to be RTL or AL."
                );
            }
        }

        return normalized;
    }

    // Other letters are treated as RTL/AL
    static bool IsRTLorAL(UnicodeCategory cat)
    {
        // For example, a Hebrew or Arabic letter has category OtherLetter, so it counts as RTL
        // here.
        return cat == UnicodeCategory.OtherLetter;
    }

    // Letters of any LTR-style script
    static bool IsL(UnicodeCategory cat)
    {
        // For example, "a" (LowercaseLetter) or "Ⅻ" (LetterNumber) counts as LTR.
        return cat == UnicodeCategory.UppercaseLetter ||
               cat == UnicodeCategory.LowercaseLetter ||
               cat == UnicodeCategory.TitlecaseLetter ||
               cat == UnicodeCategory.ModifierLetter ||
               cat == UnicodeCategory.OtherLetter ||
               cat == UnicodeCategory.LetterNumber;
    }
}
