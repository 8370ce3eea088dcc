namespace nmsSupportFunctions
{
    public static class ClassWildcard
    {
        /// <summary>
        /// Сравнивает всю строку со всем шаблоном: '*' - любая последовательность символов (в том числе пустая),
        /// '?' - ровно один символ, остальные символы означают сами себя.
        /// </summary>
        /// <param name="input">Строка свойства объекта</param>
        /// <param name="pattern">Значение из Selector'а</param>
        /// <param name="caseSensitive">false - регистр не учитывается</param>
        /// <returns>true, если строка соответствует шаблону</returns>
        public static bool IsMatch(string input, string pattern, bool caseSensitive)
        {
            if (!caseSensitive)
            {
                input = input.ToLowerInvariant();
                pattern = pattern.ToLowerInvariant();
            }
            int i = 0, p = 0;
            int starP = -1, starI = 0;//позиция последней '*' в шаблоне и позиция строки, с которой она сопоставлена
            while (i < input.Length)
            {
                if (p < pattern.Length && (pattern[p] == '?' || pattern[p] == input[i]))
                {
                    i++;
                    p++;
                }
                else if (p < pattern.Length && pattern[p] == '*')
                {
                    starP = p++;
                    starI = i;
                }
                else if (starP > -1)
                {
                    //'*' забирает еще один символ, сравнение продолжается после нее
                    p = starP + 1;
                    i = ++starI;
                }
                else
                {
                    return false;
                }
            }
            while (p < pattern.Length && pattern[p] == '*')
            {
                p++;
            }
            return p == pattern.Length;
        }
    }
}
