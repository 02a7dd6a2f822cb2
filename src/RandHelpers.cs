/*
 * Produces random integers, doubles and strings from one static Random created when the class is
 * first used, so every method draws from the same sequence.
 */
using System;
using System.Text;

public static class RandHelpers
{
    private static Random random = new Random();
    public static int RandMinMax(int min, int max)
    {
        // The upper bound is exclusive: RandMinMax(1, 5) returns 1 to 4, and min greater than max
        // throws ArgumentOutOfRangeException.
        return random.Next(min, max);
    }

    public static int randMinMax(int min, int max)
    {
        return random.Next(min, max);
    }

    public static double randFloat()
    {
        double randomNumber = random.NextDouble();
        return randomNumber;
    }

    public static string randHexString(int length = 32)
    {
        StringBuilder result = new StringBuilder();
        for (int i = 0; i < length; i++)
        {
            // Each character is picked uniformly from the 16 hex digits; a length of 0 or less
            // gives "".
            int index = random.Next("0123456789abcdef".Length);
            result.Append("0123456789abcdef"[index]);
        }
        return result.ToString();
    }

    public static string RandomString(int length, bool includeUppercase = true, bool includeLowercase = true, bool includeNumbers = true)
    {
        StringBuilder result = new StringBuilder();
        string characters = "";
        string letters = "";

        if (includeUppercase)
        {
            characters += "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            letters += "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        }
        if (includeLowercase)
        {
            characters += "abcdefghijklmnopqrstuvwxyz";
            letters += "abcdefghijklmnopqrstuvwxyz";
        }
        // Digits are added to the pool but not to letters, so they can never be the first
        // character.
        if (includeNumbers) characters += "0123456789";

        if (string.IsNullOrEmpty(characters))
        {
            throw new ArgumentException("At least one type of character (uppercase, lowercase, number) must be included.");
        }
        // When letters are enabled the first character is always a letter. Because length is
        // decremented here, a length of 0 still yields one letter: length 3 gives one letter and
        // then two characters from the full pool.
        if (includeUppercase || includeLowercase)
        {
            int index = random.Next(0, letters.Length);
            result.Append(letters[index]);
            length--;
        }

        for (int i = 0; i < length; i++)
        {
            int index = random.Next(0, characters.Length);
            result.Append(characters[index]);
        }
        return result.ToString();
    }

}
