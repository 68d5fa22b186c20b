using System;
using UnityEngine;

namespace TMPro
{
    [Serializable]
    public class TMP_DigitValidator : TMP_InputValidator
    {
        // Custom text input validation function
        public override char Validate(ref string text, ref int pos, char ch)
        {
            // Check for a valid digit.
            if (ch >= 0x30 && ch <= 0x39)
            {
                // Inserts the digit at the caret and moves the caret past it.
                text = text.Insert(pos, ch.ToString());
                pos += 1;
                return ch;
            }

            // Returning (char)0 rejects the character.
            return (char)0;
        }
    }
}
