/*
 * Shortens a number to about sym characters with a thousands suffix, and keeps values under 1000
 * as plain digits.
 */
using UnityEngine;


public static class NumberFormatter
{
    static string[] _suffixes;

    static NumberFormatter()
    {
        _suffixes = new[] { "k", "M", "B", "T", "P", "E", "Z", "Y" };
    }

    public static string Format(int number, int sym = 4)
    {
        var str = string.Empty;
        var digits = Mathf.CeilToInt(Mathf.Log10(number + 1) );
        var tail = digits % 3;
        if (tail == 0)
            tail = 3;

        var head = number > 0 ? number / (int)(Mathf.Pow(10f, digits - tail)) : number;

        var suffixInd = (digits - 1) / 3;

        str += head.ToString();
        if (suffixInd > 0)
        {
            sym -= tail + 1;
            // For 12345 the values are digits 5, tail 2, head 12 and suffixInd 1; sym becomes
            // 4-3=1 and tailNum floor(123.45 % 10)=3, giving 12.3k. A zero tail such as 12005
            // drops the decimal, giving 12k.
            var tailNum = Mathf.Floor((number / Mathf.Pow(10f, digits - tail - sym)) % Mathf.Pow(10f, sym));
            if (tailNum >= 1)
            {
                str += '.' + tailNum.ToString(new string('0', sym));
            }

            var suffix = _suffixes[suffixInd - 1];
            str += suffix;
        }

        return str;
    }
}
