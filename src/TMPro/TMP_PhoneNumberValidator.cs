/*
 * Formats digits typed into a TextMeshPro field as a phone number shaped (xxx) xxx-xxxx, adding
 * the brackets, space and dash itself and moving the caret past them. Any other character is
 * rejected with the null character.
 */
using System;
using UnityEngine;

namespace TMPro
{
    [Serializable]
    public class TMP_PhoneNumberValidator : TMP_InputValidator
    {
        // Custom text input validation function
        public override char Validate(ref string text, ref int pos, char ch)
        {
            Debug.Log("Trying to validate...");

            // Check for a 0-9 digit.
            if (ch < 0x30 || ch > 0x39)
        return (char)0;

    // Now we will insert the left parenthesis at position 0 and shift
    // the ')' at position 4.
    int length = text.Length;

    // If the length of the string is 0 we will only process the left parenthesis.
    for (int i = 0; i < length + 1; i++)
    {
        // Every pass sets pos, but text changes only on the pass where i equals the current
        // length, so the loop amounts to one step chosen by the length: an empty text plus 5
        // becomes (5 with the caret at 2.
        switch (i)
        {
            case 0:  // '('
                if (i == length)
                {
                    text = "(" + ch;
                }

                pos = 2;
                break;
            case 1:  // 'x'
                if (i == length)
                {
                    text += ch;
                }

                pos = 2;
                break;
            case 2:  // 'x'
                if (i == length)
                {
                    text += ch;
                }

                pos = 3;
                break;
            case 3:  // ')'
                if (i == length)
                {
                    // Length 3, e.g. (55 plus 5, gives (555) with a trailing space and caret 6;
                    // cases 4 and 5 rebuild the separator when the text was cut short.
                    text = text + ch + ") ";
                }

                pos = 6;
                break;
            case 4:  // ' '
                if (i == length)
                {
                    text = text + ") " + ch;
                }

                pos = 7;
                break;
            case 5:  // ' '
                if (i == length)
                {
                    text = text + " " + ch;
                }

                pos = 7;
                break;
            case 6:
                if (i == length)
                {
                    text += ch;
                }

                pos = 7;
                break;
            case 7:
                if (i == length)
                {
                    text += ch;
                }

                pos = 8;
                break;
            case 8:
                if (i == length)
                {
                    // Length 8, e.g. (555) 12 plus 3, gives (555) 123- with caret 10.
                    text = text + ch + "-";
                }

                pos = 10;
                break;
            case 9:
                if (i == length)
                {
                    text = text + "-" + ch;
                }

                pos = 11;
                break;
            case 10:
                if (i == length)
                {
                    text += ch;
                }

                pos = 11;
                break;
            case 11:
                if (i == length)
                {
                    text += ch;
                }

                pos = 12;
                break;
            case 12:
                if (i == length)
                {
                    text += ch;
                }

                pos = 13;
                break;
            case 13:
                if (i == length)
                {
                    text += ch;
                }

                pos = 14;
                break;
        }
    }

    // From length 14 on no case matches the length, so text stays unchanged, pos ends at 14 from
    // case 13, and the digit is still returned.
    return ch;
        }
    }
}
